// Stand-in for Microsoft.UI.Xaml.Input.PointerEventHandler (handler of pointer routed events).
namespace Microsoft.UI.Xaml.Input;

public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);
