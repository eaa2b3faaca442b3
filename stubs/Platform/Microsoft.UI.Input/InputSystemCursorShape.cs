// Stand-in for Microsoft.UI.Input.InputSystemCursorShape (system cursor shapes).
namespace Microsoft.UI.Input;

public enum InputSystemCursorShape
{
    Arrow = 0,
    Hand = 3,
}
