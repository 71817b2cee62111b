// Stand-in for the phone's screen (part of the device stand-in): what the user sees, as plain text. The
// shown page (navigation top, current tab or modal page) and the open popup are walked, one visible
// element a line: labels, [buttons], "entries": text, pickers, switches, list rows (- ...), map pins,
// a fetched web page's text and [links].
// Below come the open alert or dialog, the other app the app waits on, notifications, home-screen
// widgets, and what happened since the last screen: toasts, links/mails/dials opened, gate unlocks,
// permission requests and crashes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Plugin.BLE;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AButton = Android.Widget.Button;
using AListView = Android.Widget.ListView;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using ViewStates = Android.Views.ViewStates;

namespace Phone
{
    public static class Screen
    {
        private static readonly ConditionalWeakTable<Cell, object> appeared = new ConditionalWeakTable<Cell, object>();
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private static readonly ConditionalWeakTable<View, object> itemOfView = new ConditionalWeakTable<View, object>();
        private static readonly ConditionalWeakTable<ItemsView, Label> emptyLabels = new ConditionalWeakTable<ItemsView, Label>();
        private static readonly FieldInfo namesField = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);
        private static int toastsSeen, requestsSeen, crashesSeen, intentsSeen, unlocksSeen, permissionsSeen;

        /// <summary>The screen as text, one element a line; the home-screen widgets too when asked for
        /// (or when the app is closed and the home screen shows).</summary>
        public static string Render(bool widgets = false)
        {
            var lines = Program.OnUi(() =>
            {
                var shown = new List<string>();
                var activity = HostDevice.CurrentActivity;
                if (activity == null)
                    shown.Add("== home screen (the app is closed; 'open' starts it) ==");
                else if (activity is FormsAppCompatActivity)
                    WriteForms(shown);
                else
                    WriteNative(activity, shown);
                return shown;
            });
            WriteDialogs(lines);
            WriteNews(lines);
            if (widgets || HostDevice.CurrentActivity == null)
                HomeScreen.Write(lines);
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        // The shown page

        /// <summary>The page the user sees (not a popup): the top modal page, or the main page, down
        /// through navigation stacks, tabs and flyouts.</summary>
        internal static Page CurrentPage()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case IPageContainer<Page> container when container.CurrentPage != null:
                        page = container.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        /// <summary>The popup on top of the page, or null.</summary>
        internal static PopupPage TopPopup() => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>The tabbed page the shown page is a tab of (directly or in a navigation stack), or null.</summary>
        internal static TabbedPage Tabs(Page page)
        {
            for (Element element = page; element != null; element = element.Parent)
            {
                if (element is TabbedPage tabs)
                    return tabs;
            }
            return null;
        }

        /// <summary>The toolbar items shown for the page (its own and its containers').</summary>
        internal static IEnumerable<ToolbarItem> Toolbar(Page page)
        {
            for (Element element = page; element is Page owner; element = element.Parent)
            {
                foreach (var item in owner.ToolbarItems)
                    yield return item;
            }
        }

        internal static string TitleOf(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title;

        private static void WriteForms(List<string> lines)
        {
            var page = CurrentPage();
            if (page == null)
            {
                lines.Add("== (no page) ==");
                return;
            }
            lines.Add("== " + Heading(page) + " ==");
            var tabs = Tabs(page);
            if (tabs != null)
                lines.Add("  tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? "*" + TitleOf(p) + "*" : TitleOf(p))));
            var toolbar = Toolbar(page).ToList();
            if (toolbar.Count > 0)
                lines.Add("  " + string.Join(" ", toolbar.Select(t => "[" + t.Text + "]")));
            WriteTree(page, lines);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                lines.Add("(popup) " + popup.GetType().Name);
                WriteTree(popup, lines);
            }
        }

        private static string Heading(Page page) =>
            page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");

        private static void WriteTree(Element parent, List<string> lines)
        {
            foreach (var child in Children(parent))
                WriteElement(child, lines);
        }

        private static void WriteElement(Element element, List<string> lines)
        {
            switch (element)
            {
                case Xamarin.Forms.ListView list:
                    foreach (var child in Children(list))
                    {
                        if (child is Cell cell)
                            lines.Add((IsGroupHeader(list, cell) ? "    # " : "    - ") + RowText(cell));
                        else
                            WriteElement(child, lines);
                    }
                    return;
                case View view when ItemOf(view) != null:
                    lines.Add("    - " + RowText(view));
                    return;
                case Map map:
                    lines.Add("  (map)");
                    foreach (var pin in map.Pins)
                        lines.Add("    (pin) " + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : " - " + pin.Address));
                    return;
                case WebView web when NativeWeb(web)?.PageText != null:
                    lines.Add("  (web) " + NativeWeb(web).PageText);
                    foreach (var link in NativeWeb(web).Links)
                        lines.Add("    [" + link.Key + "]");
                    return;
            }
            var text = Describe(element);
            if (text != null)
                lines.Add("  " + text);
            WriteTree(element, lines);
        }

        private static bool IsGroupHeader(Xamarin.Forms.ListView list, Cell cell)
        {
            if (!list.IsGroupingEnabled)
                return false;
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, items.Count).Any(g => items.GetGroup(g).HeaderContent == cell);
        }

        /// <summary>A list row as one line: what its cell shows, parts joined by " | ".</summary>
        internal static string RowText(Element row)
        {
            var parts = new List<string>();
            if (row is TextCell textCell)
            {
                parts.Add(textCell.Text);
                parts.Add(textCell.Detail);
            }
            else
            {
                var self = Describe(row);
                if (self != null)
                    parts.Add(self);
                parts.AddRange(Walk(row).Select(Describe));
            }
            var text = string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            return text.Length > 0 ? text : row.BindingContext?.ToString() ?? "";
        }

        // The element tree

        /// <summary>The visible elements under the root (not the root), in the order they are laid out.</summary>
        internal static IEnumerable<Element> Walk(Element root, bool hiddenToo = false)
        {
            foreach (var child in Children(root, hiddenToo))
            {
                yield return child;
                foreach (var below in Walk(child, hiddenToo))
                    yield return below;
            }
        }

        /// <summary>What the element shows inside it: a list's rows (cells made from its template, as its
        /// renderer makes them), a collection's item views, a cell's view, else its logical children.</summary>
        internal static IReadOnlyList<Element> Children(Element element, bool hiddenToo = false)
        {
            IEnumerable<Element> children;
            switch (element)
            {
                case Xamarin.Forms.ListView list:
                    children = ListChildren(list);
                    break;
                case ItemsView items:
                    children = ItemChildren(items);
                    break;
                case ViewCell cell:
                    children = new Element[] { cell.View };
                    break;
                case Cell _:
                    children = Enumerable.Empty<Element>();
                    break;
                default:
                    children = ((IElementController)element).LogicalChildren;
                    break;
            }
            return children.Where(c => c != null && (hiddenToo || !(c is VisualElement visual) || visual.IsVisible)).ToList();
        }

        private static IEnumerable<Element> ListChildren(Xamarin.Forms.ListView list)
        {
            var controller = (IListViewController)list;
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cells = new List<Element>();
            if (controller.HeaderElement != null)
                cells.Add(controller.HeaderElement);
            for (var i = 0; i < items.Count; i++)
            {
                if (list.IsGroupingEnabled)
                {
                    var group = items.GetGroup(i);
                    cells.Add(group.HeaderContent);
                    for (var j = 0; j < group.Count; j++)
                        cells.Add(Appear(controller, group[j]));
                }
                else
                {
                    cells.Add(Appear(controller, items[i]));
                }
            }
            if (controller.FooterElement != null)
                cells.Add(controller.FooterElement);
            return cells;
        }

        /// <summary>A row's cell appears (once), as when the list first shows it; the app hears of it
        /// right after, as its own work on the UI thread.</summary>
        private static Cell Appear(IListViewController list, Cell cell)
        {
            if (!appeared.TryGetValue(cell, out _))
            {
                appeared.Add(cell, null);
                HostDevice.Post(() => list.SendCellAppearing(cell));
            }
            return cell;
        }

        /// <summary>The item views of a collection, made once per item from its template and kept.</summary>
        private static IEnumerable<Element> ItemChildren(ItemsView items)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var views = itemViews.GetOrCreateValue(items);
            foreach (var gone in views.Keys.Where(k => !source.Contains(k)).ToList())
            {
                items.RemoveLogicalChild(views[gone]);
                views.Remove(gone);
            }
            if (source.Count == 0)
            {
                if (items.EmptyView is View emptyView)
                    return new[] { emptyView };
                if (items.EmptyView is string emptyText)
                {
                    var label = emptyLabels.GetValue(items, _ => new Label());
                    label.Text = emptyText;
                    return new[] { label };
                }
                return Enumerable.Empty<Element>();
            }
            var children = new List<Element>();
            foreach (var item in source)
            {
                if (item == null)
                    continue;
                if (!views.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                    itemOfView.AddOrUpdate(view, item);
                    views[item] = view;
                }
                children.Add(view);
            }
            return children;
        }

        /// <summary>The native web view showing a Forms web view's page, or null.</summary>
        internal static Android.Webkit.WebView NativeWeb(WebView web) =>
            (Xamarin.Forms.Platform.Android.Platform.GetRenderer(web) as Xamarin.Forms.Platform.Android.ViewRenderer<WebView, Android.Webkit.WebView>)?.Control;

        /// <summary>The item a collection's item view shows, or null when the view is no item view.</summary>
        internal static object ItemOf(View view) => itemOfView.TryGetValue(view, out var item) ? item : null;

        // One element, as a line

        /// <summary>How an element shows on a line, or null for a container or an element showing nothing.</summary>
        internal static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return NullIfEmpty(TextOf(label));
                case Xamarin.Forms.Button button:
                    return "[" + (NullIfEmpty(button.Text) ?? NameOf(button) ?? "button") + "]" + Disabled(button);
                case ImageButton imageButton:
                    return "[" + (NameOf(imageButton) ?? SourceName(imageButton.Source) ?? "image button") + "]" + Disabled(imageButton);
                case Entry entry:
                    return Field(entry, entry.Placeholder, entry.IsPassword);
                case Editor editor:
                    return Field(editor, editor.Placeholder, false);
                case SearchBar searchBar:
                    return Field(searchBar, searchBar.Placeholder, false);
                case Picker picker:
                    return (NullIfEmpty(picker.Title) ?? NameOf(picker) ?? "picker") + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)") + " (picker)";
                case Xamarin.Forms.DatePicker datePicker:
                    return (NameOf(datePicker) ?? "date") + ": " + datePicker.Date.ToString(NullIfEmpty(datePicker.Format) ?? "yyyy-MM-dd") + " (date)";
                case Xamarin.Forms.TimePicker timePicker:
                    return (NameOf(timePicker) ?? "time") + ": " + DateTime.Today.Add(timePicker.Time).ToString(NullIfEmpty(timePicker.Format) ?? "HH:mm") + " (time)";
                case Switch toggle:
                    return (NameOf(toggle) ?? "switch") + " (switch " + (toggle.IsToggled ? "on" : "off") + ")";
                case CheckBox checkBox:
                    return "[" + (checkBox.IsChecked ? "x" : " ") + "] " + (NameOf(checkBox) ?? "");
                case RadioButton radio:
                    return "(" + (radio.IsChecked ? "o" : " ") + ") " + (radio.Content as string ?? NameOf(radio) ?? "");
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case WebView web:
                    return "(web) " + ((web.Source as UrlWebViewSource)?.Url ?? "page");
                case Image image when image.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    return "[" + (NameOf(image) ?? SourceName(image.Source) ?? "image") + "]";
                default:
                    return null;
            }
        }

        /// <summary>A label's text as shown (its spans joined, its text transform applied).</summary>
        internal static string TextOf(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            return text == null ? null : TextTransformUtilites.GetTransformedText(text, label.TextTransform);
        }

        /// <summary>The element's x:Name (or StyleId/AutomationId), or null.</summary>
        internal static string NameOf(Element element)
        {
            for (Element scopeOwner = element; scopeOwner != null; scopeOwner = scopeOwner.Parent)
            {
                if (NameScope.GetNameScope(scopeOwner) is NameScope scope && namesField?.GetValue(scope) is IDictionary names)
                {
                    foreach (DictionaryEntry entry in names)
                    {
                        if (entry.Value == element)
                            return (string)entry.Key;
                    }
                }
            }
            return NullIfEmpty(element.StyleId) ?? NullIfEmpty(element.AutomationId);
        }

        private static string Field(InputView input, string placeholder, bool isPassword)
        {
            var text = input.Text ?? "";
            return ("\"" + (NullIfEmpty(placeholder) ?? NameOf(input) ?? "entry") + "\": " + (isPassword ? new string('*', text.Length) : text)).TrimEnd() + Disabled(input);
        }

        /// <summary>A disabled element, or one that lets taps through (the app's way to grey a button out).</summary>
        private static string Disabled(VisualElement element) => element.IsEnabled && !element.InputTransparent ? "" : " (disabled)";

        private static string SourceName(ImageSource source) => NullIfEmpty((source as FileImageSource)?.File);

        private static string NullIfEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

        // A native (non-Forms) activity

        private static void WriteNative(Activity activity, List<string> lines)
        {
            lines.Add("== " + activity.GetType().Name + " ==");
            var rows = new Dictionary<(AListView, int), int>();
            foreach (var (view, list, position) in NativeViews(activity.Window.DecorView, null, -1))
            {
                var text = (view as ATextView)?.Text;
                if (string.IsNullOrEmpty(text))
                    continue;
                if (list == null)
                    lines.Add("  " + (view is AButton ? "[" + text + "]" : text));
                else if (rows.TryGetValue((list, position), out var line))
                    lines[line] += " | " + text;
                else
                {
                    rows[(list, position)] = lines.Count;
                    lines.Add("    - " + text);
                }
            }
        }

        /// <summary>The visible native views in order, each with the list and row it is in (or null, -1).</summary>
        internal static IEnumerable<(AView View, AListView List, int Position)> NativeViews(AView view, AListView list, int position)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return (view, list, position);
            if (view is AListView listView && listView.Adapter != null)
            {
                for (var i = 0; i < listView.Adapter.Count; i++)
                {
                    foreach (var row in NativeViews(listView.Adapter.GetView(i, null, listView), listView, i))
                        yield return row;
                }
            }
            else if (view is AViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in NativeViews(group.GetChildAt(i), list, position))
                        yield return child;
                }
            }
        }

        // Dialogs and news

        private static void WriteDialogs(List<string> lines)
        {
            foreach (var dialog in HostDevice.Dialogs)
                lines.Add(DescribeDialog(dialog));
            foreach (var dialog in HostDevice.PageDialogs)
            {
                var kind = dialog.IsPrompt ? "prompt" : dialog.Message == null ? "choose" : "alert";
                var text = string.Join(": ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t)));
                if (dialog.IsPrompt && !string.IsNullOrEmpty(dialog.InitialValue))
                    text += " \"" + dialog.InitialValue + "\"";
                lines.Add($"({kind}) {text} " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            var waiting = Program.Waiting();
            if (waiting != null)
                lines.Add($"(waiting for another app: {Describe(waiting.Intent)}) 'file <path>' answers it, 'back' cancels");
        }

        private static string DescribeDialog(Dialog dialog)
        {
            var buttons = string.Join(" ", Finder.DialogButtons(dialog).Select(b => "[" + b.Text + "]"));
            switch (dialog)
            {
                case DatePickerDialog date:
                    return $"(date) {date.DatePicker.DateTime:yyyy-MM-dd} {buttons}";
                case TimePickerDialog _:
                    return $"(time) {buttons}";
                case AlertDialog alert:
                    return "(dialog) " + string.Join(": ", new[] { alert.Title, alert.Message }.Where(t => !string.IsNullOrEmpty(t))) + " " + buttons;
                default:
                    return "(dialog) " + dialog.GetType().Name;
            }
        }

        private static string Describe(Android.Content.Intent intent) =>
            string.Join(" ", new[] { intent.Action, intent.Type, intent.Data?.ToString() }.Where(t => !string.IsNullOrEmpty(t)));

        private static void WriteNews(List<string> lines)
        {
            foreach (var notification in HostDevice.Notifications.OrderBy(n => n.Key))
                lines.Add($"(notification {notification.Key}) {notification.Value.Title}: {notification.Value.BigText ?? notification.Value.Text}");
            foreach (var toast in Since(HostDevice.Toasts, ref toastsSeen))
                lines.Add("(toast) " + toast);
            foreach (var request in Since(DeviceRequests.History, ref requestsSeen))
                lines.Add("(opened) " + request);
            foreach (var intent in Since(HostDevice.OutsideIntents, ref intentsSeen).Where(i => i.RequestCode < 0))
                lines.Add("(opened) " + Describe(intent.Intent));
            foreach (var unlock in Since(SimulatedRadio.Unlocks, ref unlocksSeen))
                lines.Add("(gate) " + unlock);
            foreach (var request in Since(HostDevice.PermissionRequests, ref permissionsSeen))
                lines.Add("(permission asked) " + string.Join(", ", request.Permissions) + (HostDevice.GrantPermissionRequests ? ": allowed" : ": denied"));
            foreach (var crash in Since(HostDevice.Crashes, ref crashesSeen))
            {
                lines.Add($"(crash) {crash.GetType().Name}: {crash.Message}");
                Console.Error.WriteLine(crash);
            }
        }

        private static IEnumerable<T> Since<T>(IReadOnlyList<T> all, ref int seen)
        {
            var news = all.Skip(seen).ToList();
            seen = all.Count;
            return news;
        }
    }
}
