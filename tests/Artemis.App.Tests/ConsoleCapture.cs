namespace Artemis.App.Tests;

/// <summary>
/// What is printed to the console (where the head's stand-ins print what they would do) while it
/// lives; the console keeps printing as before.
/// </summary>
public sealed class ConsoleCapture : IDisposable
{
    readonly TextWriter _original = Console.Out;
    readonly StringWriter _captured = new();

    public ConsoleCapture() => Console.SetOut(TextWriter.Synchronized(new Tee(_original, _captured)));

    public string Text => _captured.ToString();

    public void Dispose() => Console.SetOut(_original);

    sealed class Tee(TextWriter a, TextWriter b) : TextWriter
    {
        public override System.Text.Encoding Encoding => a.Encoding;
        public override void Write(char value) { a.Write(value); b.Write(value); }
        public override void Write(string value) { a.Write(value); b.Write(value); }
        public override void WriteLine(string value) { a.WriteLine(value); b.WriteLine(value); }
    }
}
