namespace Artemis.App.Helpers;

public static class StringExtensions
{
    /// <summary>The text backwards: "ab " gives " ba".</summary>
    public static string Rev(this string text) => text == null ? null : string.Concat(text.Reverse());
}
