namespace Artemis.Services
{
    /// <summary>
    /// Names the text encoding used when writing a shared file.
    /// </summary>
    public enum ShareFileEncoding
    {
        Utf8,
        Windows1250,
        /// <summary>
        /// UTF-8 z dodanym BOM - preferuje np. Excel przy CSV.
        /// </summary>
        Utf8WithBom,
        Win1250 = Windows1250,
    }
}
