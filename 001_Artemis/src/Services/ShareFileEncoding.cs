namespace Artemis.Services
{
    /// <summary>
    /// Names the text encoding used when writing a shared file.
    /// </summary>
    public enum ShareFileEncoding
    {
        Utf8,
        Windows1250,
    }
}
