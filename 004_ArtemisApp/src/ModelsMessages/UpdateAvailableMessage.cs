/*
 * Announces an available release. The raw version string is the message value, with a parsed
 * Version, a page URL and a download URL alongside.
 */
using System;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class UpdateAvailableMessage : ValueChangedMessage<string>
    {
        // Parsed version of the new release, for comparisons
        public Version Version { get; }
        public string PageUrl { get; }
        public string DownloadUrl { get; }

        /// <summary>
        /// A null version, pageUrl or downloadUrl throws ArgumentNullException, but versionStr is
        /// not checked.
        /// </summary>
        public UpdateAvailableMessage(string versionStr, Version version, string pageUrl, string downloadUrl)
            : base(versionStr)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            PageUrl = pageUrl ?? throw new ArgumentNullException(nameof(pageUrl));
            DownloadUrl = downloadUrl ?? throw new ArgumentNullException(nameof(downloadUrl));
        }
    }
}
