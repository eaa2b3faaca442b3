// Stand-in for Microsoft.UI.Xaml.DependencyPropertyChangedCallback (per-property change callback).
namespace Microsoft.UI.Xaml;

public delegate void DependencyPropertyChangedCallback(DependencyObject sender, DependencyProperty dp);
