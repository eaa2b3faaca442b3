// Stand-in for Microsoft.UI.Xaml.DependencyProperty (identifier of a XAML property).
namespace Microsoft.UI.Xaml;

public sealed class DependencyProperty
{
    internal DependencyProperty(string name, object defaultValue)
    {
        Name = name;
        DefaultValue = defaultValue;
    }

    internal string Name { get; }

    internal object DefaultValue { get; }
}
