// Stand-in for Microsoft.UI.Input.InputSystemCursor (a system-provided pointer cursor).
namespace Microsoft.UI.Input;

public sealed class InputSystemCursor : InputCursor
{
    InputSystemCursor(InputSystemCursorShape shape)
    {
        CursorShape = shape;
    }

    public InputSystemCursorShape CursorShape { get; }

    /// <summary>
    /// Only the shape is recorded here; unlike WinUI, no system cursor is loaded, so nothing on
    /// screen changes.
    /// </summary>
    public static InputSystemCursor Create(InputSystemCursorShape type) => new InputSystemCursor(type);
}
