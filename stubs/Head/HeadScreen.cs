// Stand-in for the Windows head's screen, pointer and keyboard: prints the current page's visible texts and turns commands into taps and typing.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Head
{
    /// <summary>
    /// Prints what a real screen would draw, except that every element whose IsVisible chain is
    /// true counts as shown, including elements with zero opacity and elements that are clipped or
    /// scrolled out of view.
    /// </summary>
    public sealed class HeadScreen
    {
        static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        readonly Window _window;
        readonly HeadDialogs _dialogs;
        readonly ConditionalWeakTable<Element, Dictionary<object, Element>> _items = new();
        string _shown;

        public HeadScreen(Window window, HeadDialogs dialogs)
        {
            _window = window;
            _dialogs = dialogs;
        }

        /// <summary>The page in front: the top modal page, else the window's page down to the shown child.</summary>
        public Page CurrentPage
        {
            get
            {
                var root = _window.Page;
                var page = root?.Navigation.ModalStack.LastOrDefault() ?? root;
                while (true)
                {
                    if (page != null) page.IsPlatformEnabled = true;
                    switch (page)
                    {
                        case Shell shell:
                            // The Windows head's shell view creates the current content's page; here it is done on demand.
                            page = shell.CurrentPage ?? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
                            break;
                        case NavigationPage navigation: page = navigation.CurrentPage; break;
                        case FlyoutPage flyout: page = flyout.Detail; break;
                        case TabbedPage tabs: page = tabs.CurrentPage; break;
                        default: return page;
                    }
                }
            }
        }

        /// <summary>Prints the screen when its text differs from what was last printed.</summary>
        public void Render()
        {
            var page = CurrentPage;
            if (page == null) return;
            var text = new StringBuilder("== " + page.GetType().Name);
            if (!string.IsNullOrEmpty(page.Title)) text.Append(" \"" + page.Title + "\"");
            if (Shell.Current?.CurrentState != null) text.Append(" at " + Shell.Current.CurrentState.Location);
            text.AppendLine(" ==");
            if (page.ToolbarItems.Count > 0)
                text.AppendLine("  toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => Label(t, "[" + t.Text + "]"))));
            if (FlyoutItems().Any())
                text.AppendLine("  flyout: " + string.Join(" ", FlyoutItems().Select(m => Label(m, "[" + m.Text + "]"))));
            foreach (var element in Visible(page))
            {
                var shown = Text(element);
                if (shown != null) text.AppendLine("  " + Label(element, shown));
            }
            foreach (var line in _dialogs.Lines()) text.AppendLine(line);
            var screen = text.ToString();
            if (screen == _shown) return;
            _shown = screen;
            Console.Write(screen);
        }

        /// <summary>The menu items of the shell's flyout while it is open.</summary>
        static IEnumerable<MenuItem> FlyoutItems() => Shell.Current is { FlyoutIsPresented: true } shell
            ? shell.Items.Select(i => i.GetType().GetProperty("MenuItem")?.GetValue(i)).OfType<MenuItem>() : Enumerable.Empty<MenuItem>();

        static string Label(Element e, string text) => string.IsNullOrEmpty(e.StyleId) ? text : e.StyleId + ": " + text;

        static string Text(Element e) => e switch
        {
            Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : NullIfEmpty(l.Text),
            Button b => "[" + b.Text + "]" + (b.IsEnabled ? "" : " (disabled)"),
            RadioButton r => (r.IsChecked ? "(o) " : "( ) ") + r.Content,
            CheckBox c => c.IsChecked ? "[x]" : "[ ]",
            Switch s => s.IsToggled ? "(on)" : "(off)",
            Entry { IsPassword: true } p => "<" + new string('*', p.Text?.Length ?? 0) + ">" + Hint(p),
            InputView i => "<" + i.Text + ">" + Hint(i),
            Picker p => "<" + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "") + "> " + p.Title,
            DatePicker d => "<" + d.Date?.ToString("d") + ">",
            TimePicker t => "<" + t.Time + ">",
            TextCell c => c.Text + (string.IsNullOrEmpty(c.Detail) ? "" : " / " + c.Detail),
            ActivityIndicator { IsRunning: true } => "(busy)",
            _ => null,
        };

        static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

        static string Hint(InputView i) => string.IsNullOrEmpty(i.Text) && !string.IsNullOrEmpty(i.Placeholder) ? " " + i.Placeholder : "";

        IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement { IsVisible: false }) yield break;
            yield return e;
            foreach (var child in Children(e))
                foreach (var d in Visible(child))
                    yield return d;
        }

        IEnumerable<Element> Children(Element e) => e switch
        {
            // Item views have no children until a platform realizes their items; the head realizes them from the template.
            StructuredItemsView s => new[] { s.Header as Element }.Concat(Realize(s, s.ItemsSource, s.ItemTemplate, s is GroupableItemsView { IsGrouped: true }))
                .Concat(new[] { s.Footer as Element }).Where(c => c != null),
            ItemsView i => Realize(i, i.ItemsSource, i.ItemTemplate, false),
            ListView l => Realize(l, l.ItemsSource, l.ItemTemplate, l.IsGroupingEnabled),
            ViewCell c => new[] { c.View },
            _ => ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>(),
        };

        /// <summary>
        /// Unlike CollectionView and ListView on Windows, every item is realized at once with no
        /// virtualization, a grouped source is flattened to its items with no group headers or
        /// footers, and the same item object listed twice is shown once.
        /// </summary>
        IEnumerable<Element> Realize(Element owner, IEnumerable source, DataTemplate template, bool grouped)
        {
            var items = source?.Cast<object>() ?? Enumerable.Empty<object>();
            if (grouped) items = items.SelectMany(g => g is IEnumerable group and not string ? group.Cast<object>() : new[] { g });
            var known = _items.GetOrCreateValue(owner);
            var shown = new Dictionary<object, Element>(ReferenceEqualityComparer.Instance);
            foreach (var item in items)
            {
                if (item == null || shown.ContainsKey(item)) continue;
                if (!known.TryGetValue(item, out var view))
                {
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                    view = chosen?.CreateContent() as Element ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    view.Parent = owner;
                }
                shown[item] = view;
            }
            _items.AddOrUpdate(owner, shown);
            // An EmptyViewTemplate is ignored: a non-view EmptyView is shown as a Label of its
            // ToString text.
            if (shown.Count == 0 && owner is ItemsView { EmptyView: { } empty })
                return new[] { empty as Element ?? new Label { Text = empty.ToString() } };
            return shown.Values;
        }

        /// <summary>Finds a visible element by x:Name, else by its shown text.</summary>
        Element Find(string target)
        {
            var page = CurrentPage;
            if (page == null) return null;
            var all = page.ToolbarItems.Cast<Element>().Concat(FlyoutItems()).Concat(Visible(page)).ToList();
            return all.FirstOrDefault(e => e.StyleId == target)
                ?? all.FirstOrDefault(e => string.Equals(Plain(e), target, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(e => Plain(e)?.Contains(target, StringComparison.OrdinalIgnoreCase) == true);
        }

        static string Plain(Element e) => e switch
        {
            MenuItem m => m.Text,
            Button b => b.Text,
            InputView i => string.IsNullOrEmpty(i.Text) ? i.Placeholder : i.Text,
            _ => Text(e),
        };

        public void Tap(string target)
        {
            if (_dialogs.Answer("tap", target)) return;
            var element = Find(target);
            if (element == null) { Console.WriteLine("[head] nothing shown matches \"" + target + "\""); return; }
            var tapped = false;
            for (var e = element; e != null && e is not Page; e = e.Parent)
            {
                if (e is VisualElement { IsEnabled: false }) { Console.WriteLine("[head] \"" + target + "\" is disabled"); return; }
                switch (e)
                {
                    // SendClicked raises Clicked and runs the command, but not Pressed or Released
                    // as a real pointer press would.
                    case Button b: b.SendClicked(); return;
                    case ImageButton ib: ib.SendClicked(); return;
                    case RadioButton r: r.IsChecked = true; return;
                    case CheckBox c: c.IsChecked = !c.IsChecked; return;
                    case Switch s: s.IsToggled = !s.IsToggled; return;
                    case MenuItem m: ((IMenuItemController)m).Activate(); return;
                }
                if (!tapped && e is View v)
                    foreach (var gesture in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        // The recognizer fires on one tap whatever its NumberOfTapsRequired or
                        // Buttons, and the null position delegate leaves the event's GetPosition
                        // returning null.
                        SendTapped.Invoke(gesture, new object[] { v, null });
                        tapped = true;
                    }
                if (e.Parent is SelectableItemsView { SelectionMode: not SelectionMode.None } items)
                {
                    if (items.SelectionMode == SelectionMode.Single) items.SelectedItem = e.BindingContext;
                    else if (!items.SelectedItems.Remove(e.BindingContext)) items.SelectedItems.Add(e.BindingContext);
                    return;
                }
                if (e.Parent is ListView list)
                {
                    list.SelectedItem = e.BindingContext;
                    return;
                }
            }
            if (!tapped) Console.WriteLine("[head] \"" + target + "\" does nothing when tapped");
        }

        public void Type(string target, string text)
        {
            if (_dialogs.Answer("type", text)) return;
            switch (Find(target))
            {
                // The whole text is set in one step, so TextChanged fires once rather than per
                // keystroke, and Completed is never raised.
                case InputView input: input.Text = text; break;
                case Picker picker: picker.SelectedIndex = picker.Items.IndexOf(text); break;
                case null: Console.WriteLine("[head] nothing shown matches \"" + target + "\""); break;
                case var other: Console.WriteLine("[head] \"" + target + "\" (" + other.GetType().Name + ") takes no typing"); break;
            }
        }
    }
}
