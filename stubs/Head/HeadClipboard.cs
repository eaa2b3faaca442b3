// Stand-in for the Windows head's Clipboard: text kept in memory and printed when set.
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Head
{
    public sealed class HeadClipboard : IClipboard
    {
        string _text;

        public bool HasText => !string.IsNullOrEmpty(_text);

        public event EventHandler<EventArgs> ClipboardContentChanged;

        public Task SetTextAsync(string text)
        {
            _text = text;
            Console.WriteLine("[clipboard] " + text);
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string> GetTextAsync() => Task.FromResult(_text);
    }
}
