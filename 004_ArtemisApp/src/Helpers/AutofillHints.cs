/*
 * Defines an attached bindable property that tags any BindableObject with an AutofillHintKind,
 * defaulting to None; GetHint and SetHint read and write it through GetValue and SetValue.
 */
namespace Artemis.App.Helpers;

/// <summary>
/// Attached property s autofill hintom (<see cref="AutofillHintKind"/>) pre vstupné polia.
/// </summary>
public static class AutofillHints
{
    public static readonly BindableProperty HintProperty =
        BindableProperty.CreateAttached(
            "Hint",
            typeof(AutofillHintKind),
            typeof(AutofillHints),
            AutofillHintKind.None);

    public static AutofillHintKind GetHint(BindableObject view) =>
        (AutofillHintKind)view.GetValue(HintProperty);

    public static void SetHint(BindableObject view, AutofillHintKind value) =>
        view.SetValue(HintProperty, value);
}
