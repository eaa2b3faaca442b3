namespace Artemis.App.Helpers;

/// <summary>
/// Kind of value an input field offers to the platform's autofill.
/// </summary>
public enum AutofillHintKind
{
    None,
}
