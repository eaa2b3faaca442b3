/*
 * Returns the first match for a resource key, searching the running application's own dictionary
 * before its merged dictionaries in order; a missing key or no current application throws
 * KeyNotFoundException.
 */
using Microsoft.Maui.Controls;

namespace Artemis.App.Resources.Styles;

internal static class AppStyles
{
    public static T GetResource<T>(string resourceName)
    {
        if (Application.Current?.Resources.TryGetValue(resourceName, out var appValue) == true)
            return (T)appValue;

        foreach (var dictionary in Application.Current?.Resources.MergedDictionaries ?? Enumerable.Empty<ResourceDictionary>())
        {
            if (dictionary.TryGetValue(resourceName, out var value))
                return (T)value;
        }

        throw new KeyNotFoundException($"Resource {resourceName} not found");
    }
}
