/*
 * XAML markup extension that turns Key into a binding on the Value of the shared LocProxy for that
 * key, so the bound text refreshes when the language changes. The non-generic ProvideValue
 * forwards to the generic one, and the service provider is never used.
 */
using System.Resources;
using Artemis.App.Properties;

namespace Artemis.App.Helpers;

[ContentProperty(nameof(Key))]
[Microsoft.Maui.Controls.Xaml.AcceptEmptyServiceProvider]
public class TranslateExtension : Microsoft.Maui.Controls.Xaml.IMarkupExtension<Microsoft.Maui.Controls.BindingBase>
{
    public string Key { get; set; } = string.Empty;

    public Microsoft.Maui.Controls.BindingBase ProvideValue(IServiceProvider _) =>
        new Microsoft.Maui.Controls.Binding(
               path: nameof(LocProxy.Value),
               mode: Microsoft.Maui.Controls.BindingMode.Default,
               converter: null,
               converterParameter: null,
               stringFormat: null,
               source: LocProxy.For(Key));

    object Microsoft.Maui.Controls.Xaml.IMarkupExtension.ProvideValue(IServiceProvider sp)
        => ProvideValue(sp);
}
