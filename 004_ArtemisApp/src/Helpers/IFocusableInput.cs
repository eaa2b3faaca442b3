namespace Artemis.App.Helpers;

/// <summary>
/// A composite input control that can move the keyboard focus to its own entry.
/// </summary>
public interface IFocusableInput
{
    bool FocusInput();
}
