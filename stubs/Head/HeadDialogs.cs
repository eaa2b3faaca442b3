// Stand-in for the Windows head's alert, action sheet and prompt dialogs: printed with the screen, answered by commands.
using System.Reflection;
using Microsoft.Maui.Controls.Internals;

namespace Head
{
    /// <summary>
    /// Nothing is drawn: each alert, action sheet or prompt waits in a list, its task pending,
    /// until a command answers the oldest one. Unlike MAUI, a prompt's MaxLength and Keyboard are
    /// not applied, so typed text of any length comes back unchanged.
    /// </summary>
    public sealed class HeadDialogs
    {
        sealed class Dialog
        {
            public string Kind, Title, Message, Text, Accept, Cancel;
            public string[] Buttons;
            public Action<string> Answer;
        }

        readonly List<Dialog> _open = new();

        public bool IsOpen => _open.Count > 0;

        /// <summary>The keyed delegates MAUI's AlertManager looks up in the window's services.</summary>
        public Dictionary<(Type, object), object> Services()
        {
            var keys = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.AlertManager");
            object Key(string name) => keys.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            return new Dictionary<(Type, object), object>
            {
                [(typeof(Func<Page, AlertArguments, Task<bool>>), Key("DisplayAlertServiceKey"))] = (Func<Page, AlertArguments, Task<bool>>)Alert,
                [(typeof(Func<Page, ActionSheetArguments, Task<string>>), Key("DisplayActionSheetServiceKey"))] = (Func<Page, ActionSheetArguments, Task<string>>)ActionSheet,
                [(typeof(Func<Page, PromptArguments, Task<string>>), Key("DisplayPromptServiceKey"))] = (Func<Page, PromptArguments, Task<string>>)Prompt,
            };
        }

        Task<bool> Alert(Page page, AlertArguments a)
        {
            var result = new TaskCompletionSource<bool>();
            _open.Add(new Dialog { Kind = "alert", Title = a.Title, Message = a.Message, Buttons = Buttons(a.Accept, a.Cancel),
                Accept = a.Accept ?? a.Cancel, Cancel = a.Cancel, Answer = b => result.TrySetResult(b != null && b == a.Accept) });
            return result.Task;
        }

        Task<string> ActionSheet(Page page, ActionSheetArguments a)
        {
            var result = new TaskCompletionSource<string>();
            _open.Add(new Dialog { Kind = "action sheet", Title = a.Title, Buttons = Buttons((a.Buttons ?? Array.Empty<string>()).Append(a.Destruction).Append(a.Cancel).ToArray()),
                Cancel = a.Cancel, Answer = b => result.TrySetResult(b) });
            return result.Task;
        }

        Task<string> Prompt(Page page, PromptArguments a)
        {
            var result = new TaskCompletionSource<string>();
            var dialog = new Dialog { Kind = "prompt", Title = a.Title, Message = a.Message, Text = a.InitialValue, Buttons = Buttons(a.Accept, a.Cancel),
                Accept = a.Accept, Cancel = a.Cancel };
            dialog.Answer = b => result.TrySetResult(b != null && b == a.Accept ? dialog.Text : null);
            _open.Add(dialog);
            return result.Task;
        }

        static string[] Buttons(params string[] buttons) => buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray();

        public IEnumerable<string> Lines() => _open.Select(d =>
            $"!! {d.Kind} \"{d.Title}\"" + (string.IsNullOrEmpty(d.Message) ? "" : ": " + d.Message)
            + (d.Kind == "prompt" ? $" <{d.Text}>" : "") + " " + string.Join(" ", d.Buttons.Select(b => "[" + b + "]")));

        /// <summary>Answers the oldest open dialog: "accept" or "cancel" press those buttons, "tap" the one named, "type" fills a prompt.</summary>
        public bool Answer(string verb, string text)
        {
            if (_open.Count == 0) return false;
            var dialog = _open[0];
            if (verb == "type")
            {
                if (dialog.Kind == "prompt") dialog.Text = text;
                else Console.WriteLine($"[head] the open {dialog.Kind} takes no typing");
                return true;
            }
            var button = verb switch
            {
                "accept" => dialog.Accept ?? dialog.Buttons.FirstOrDefault(),
                "cancel" => dialog.Cancel,
                _ => dialog.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase)),
            };
            if (verb == "tap" && button == null)
            {
                Console.WriteLine($"[head] the open {dialog.Kind} has no button \"{text}\"");
                return true;
            }
            _open.RemoveAt(0);
            dialog.Answer(button);
            return true;
        }
    }
}
