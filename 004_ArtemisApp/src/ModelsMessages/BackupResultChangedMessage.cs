/*
 * Reports a backup outcome over the messenger. The bool value is exposed as Succeeded, next to the
 * BackupMode and BackupErrorKind given to the constructor.
 */
using Artemis.App.Helpers;
using Artemis.App.ViewModels.Setup;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class BackupResultChangedMessage : ValueChangedMessage<bool>
    {
        public bool Succeeded => Value;
        public BackupMode Mode { get; }
        public BackupErrorKind ErrorKind { get; }

        public BackupResultChangedMessage(bool succeeded, BackupMode mode, BackupErrorKind errorKind) : base(succeeded)
        {
            Mode = mode;
            ErrorKind = errorKind;
        }
    }
}
