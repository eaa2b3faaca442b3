// Stand-in for Microsoft.UI.Input.InputCursor (base of WinUI pointer cursors).
namespace Microsoft.UI.Input;

public class InputCursor
{
}
