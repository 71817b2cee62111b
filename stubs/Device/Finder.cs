// Stand-in for the user's finger (part of the device stand-in): finds what the user means on the screen,
// by the text it shows or its x:Name, and touches it as the platform would: a button is clicked, a tap
// gesture fires, a web page's link is followed, a held view gets a long press, a list row is tapped, an
// entry is focused and typed into, a picker or date is chosen, an alert or dialog is answered. A tap on a
// text goes to the nearest element around it that takes taps.
// Only what is visible and reachable counts: the open popup covers the page, an open alert everything.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Platform.Android;
using AListView = Android.Widget.ListView;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;

namespace Phone
{
    public static class Finder
    {
        private static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(View) }, null);
        private static readonly FieldInfo nativeClick = typeof(AView).GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo nativeLongClick = typeof(AView).GetField("LongClick", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Taps what shows the text or has the name (or "outside" the open popup); nth picks
        /// among several that do, in screen order.</summary>
        public static string Tap(string target, int nth = 1)
        {
            Do(Program.OnUi(() => FindTap(target, nth)));
            return null;
        }

        /// <summary>Touches and holds what shows the text or has the name: the nearest view around it
        /// that takes a long press gets it.</summary>
        public static string Hold(string target)
        {
            Do(Program.OnUi(() =>
            {
                foreach (var element in Match(Screen.Walk(Root()).ToList(), target))
                {
                    for (var parent = element.Parent; parent != null; parent = parent.Parent)
                    {
                        if (parent is ViewCell row)
                            HostDevice.RenderRow(row);
                    }
                    for (var current = element; current != null && !(current is Page); current = current.Parent)
                    {
                        var native = current is View view ? Platform.GetRenderer(view)?.View : null;
                        if (native != null && nativeLongClick?.GetValue(native) != null)
                            return IsBlocked(current) ? throw Disabled(target) : (Action)(() => native.PerformLongClick());
                    }
                }
                throw new InvalidOperationException($"Nothing takes a long press on '{target}'.");
            }));
            return null;
        }

        /// <summary>Types into an entry found by its name or placeholder, or by the name or label of the
        /// field around it (tapping the field first when its entry is not showing yet); nth picks among
        /// several that fit, in screen order.</summary>
        private static InputView focused;

        public static string Type(string target, string text, int nth = 1)
        {
            var (input, tapFirst) = Program.OnUi(() => FindInput(target, nth));
            if (tapFirst != null)
            {
                Do(tapFirst);
                if (!Program.OnUi(() => IsShown(input)))
                    throw new InvalidOperationException($"The entry of '{target}' does not show after a tap.");
            }
            if (Program.OnUi(() => !input.IsEnabled || input.IsReadOnly))
                throw new InvalidOperationException($"'{target}' can't be typed into.");
            // As with a keyboard: the entry typed into keeps the focus until another one takes it.
            var previous = focused;
            if (previous != null && previous != input)
                Do(() => previous.Unfocus());
            Do(() => input.Focus());
            // The whole text goes in with one assignment, cut to MaxLength, not key by key, so the
            // entry sees at most one text change rather than one per keystroke.
            Do(() => input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text);
            focused = input;
            return null;
        }

        /// <summary>Chooses in a picker: a Forms picker's item, a date or time through the picker's dialog,
        /// or else taps the field and then the item in what it opens (a popup list); nth picks among
        /// several that fit, in screen order.</summary>
        public static string Pick(string target, string value, int nth = 1)
        {
            var element = Program.OnUi(() =>
            {
                var elements = Screen.Walk(Root()).ToList();
                return elements.Where(e => (e is Picker || e is DatePicker || e is TimePicker) && Keys(e).Any(k => Same(k, target))).Skip(nth - 1).FirstOrDefault()
                    ?? Match(elements, target).Select(HeldPicker).Where(p => p != null).Skip(nth - 1).FirstOrDefault()
                    ?? Match(elements, target).Skip(nth - 1).FirstOrDefault()
                    ?? throw NotOnScreen(target);
            });
            switch (element)
            {
                case Picker picker:
                    var index = Program.OnUi(() => picker.Items.ToList().FindIndex(i => Same(i, value)));
                    if (index < 0)
                        throw new ArgumentException($"'{target}' has no item '{value}'.");
                    Do(() => picker.Focus());
                    // The item is chosen by setting SelectedIndex between focus and unfocus, not
                    // by touching a row of the native picker's list.
                    Do(() => picker.SelectedIndex = index);
                    Do(() => picker.Unfocus());
                    return null;
                case DatePicker datePicker:
                    if (!DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "yyyy-M-d" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        throw new ArgumentException("A date is written yyyy-MM-dd.");
                    Do(() => datePicker.Focus());
                    if (HostDevice.Dialogs.LastOrDefault() is DatePickerDialog dateDialog)
                    {
                        Do(() => dateDialog.DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day));
                        Do(() => dateDialog.GetButton((int)DialogButtonType.Positive).PerformClick());
                    }
                    else
                    {
                        Do(() => datePicker.Date = date);
                    }
                    return null;
                case TimePicker timePicker:
                    if (!TimeSpan.TryParseExact(value, new[] { @"h\:mm", @"hh\:mm" }, CultureInfo.InvariantCulture, out var time))
                        throw new ArgumentException("A time is written HH:mm.");
                    Do(() => timePicker.Focus());
                    if (HostDevice.Dialogs.LastOrDefault() is TimePickerDialog timeDialog)
                    {
                        Do(() => timeDialog.UpdateTime(time.Hours, time.Minutes));
                        Do(() => timeDialog.GetButton((int)DialogButtonType.Positive).PerformClick());
                    }
                    else
                    {
                        Do(() => timePicker.Time = time);
                    }
                    return null;
                default:
                    Tap(target, nth);
                    Program.Settle(TimeSpan.FromSeconds(5));
                    return Tap(value);
            }
        }

        /// <summary>The one picker held by the nearest field around a text (its caption), or null.</summary>
        private static View HeldPicker(Element element)
        {
            for (var container = element; container != null && !(container is Page); container = container.Parent)
            {
                var held = Screen.Walk(container, true).Prepend(container).Where(e => e is Picker || e is DatePicker || e is TimePicker).ToList();
                if (held.Count > 1)
                    return null;
                if (held.Count == 1)
                    return (View)held[0];
            }
            return null;
        }

        /// <summary>Answers the open dialog or alert with one of its buttons; a prompt takes any text.</summary>
        public static string Answer(string text)
        {
            var dialog = HostDevice.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                var button = DialogButtons(dialog).FirstOrDefault(b => Same(b.Text, text))
                    ?? throw new ArgumentException($"The dialog has no button '{text}'.");
                Do(() => button.PerformClick());
                return null;
            }
            var alert = HostDevice.PageDialogs.LastOrDefault() ?? throw new InvalidOperationException("No alert or dialog is open.");
            string answer;
            if (alert.IsPrompt)
            {
                if (alert.Buttons.Count > 1 && Same(text, alert.Buttons.Last()))
                    answer = null;
                else if (Same(text, alert.Buttons.FirstOrDefault()))
                    answer = alert.InitialValue ?? "";
                else
                    answer = text;
            }
            else
            {
                answer = alert.Buttons.FirstOrDefault(b => Same(b, text)) ?? throw new ArgumentException($"The alert has no button '{text}'.");
            }
            Do(() => alert.Answer(answer));
            return null;
        }

        /// <summary>The buttons of a native dialog: positive, negative, neutral.</summary>
        internal static IEnumerable<Android.Widget.Button> DialogButtons(Dialog dialog) =>
            dialog is AlertDialog alert
                ? new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral }.Select(b => alert.GetButton((int)b)).Where(b => b != null)
                : Enumerable.Empty<Android.Widget.Button>();

        /// <summary>Runs the app's work on its UI thread (what escapes it is a crash, as on a phone) and waits a moment for it.</summary>
        private static void Do(Action action)
        {
            HostDevice.Post(action);
            HostDevice.WaitForIdle(TimeSpan.FromSeconds(5));
        }

        // Finding (these run on the UI thread)

        /// <summary>Where the user's finger can reach: the top popup, else the shown page.</summary>
        private static Element Root()
        {
            if (HostDevice.Dialogs.Count > 0 || HostDevice.PageDialogs.Count > 0)
                throw new InvalidOperationException("An alert is open: answer it first ('answer <button>').");
            if (Program.Waiting() != null)
                throw new InvalidOperationException("Another app is open for the app: 'file <path>' or 'back'.");
            var activity = HostDevice.CurrentActivity ?? throw new InvalidOperationException("The app is closed; 'open' starts it.");
            if (!(activity is FormsAppCompatActivity))
                throw new InvalidOperationException($"{activity.GetType().Name} shows no Forms page.");
            return (Element)Screen.TopPopup() ?? Screen.CurrentPage() ?? throw new InvalidOperationException("No page is shown.");
        }

        private static Action FindTap(string target, int nth = 1)
        {
            if (HostDevice.CurrentActivity is Activity activity && !(activity is FormsAppCompatActivity) && HostDevice.Dialogs.Count == 0)
                return NativeTap(activity, target);
            var root = Root();
            if (Same(target, "outside"))
            {
                if (!(root is PopupPage popup))
                    throw new InvalidOperationException("No popup is open.");
                return () => popup.SendBackgroundClick();
            }
            if (root is Page page)
            {
                var item = Screen.Toolbar(page).FirstOrDefault(t => Same(t.Text, target));
                if (item != null)
                    return () => ((IMenuItemController)item).Activate();
                var tabs = Screen.Tabs(page);
                var tab = tabs?.Children.FirstOrDefault(p => Same(Screen.TitleOf(p), target));
                if (tab != null && tabs.InputTransparent)
                    throw Disabled(target);
                if (tab != null)
                    return () => tabs.CurrentPage = tab;
            }
            var elements = Screen.Walk(root).ToList();
            foreach (var map in elements.OfType<Map>())
            {
                var pin = map.Pins.FirstOrDefault(p => Same(p.Label, target));
                if (pin != null)
                    return () => map.SendPinClicked(pin);
            }
            foreach (var web in elements.OfType<WebView>())
            {
                var link = Screen.WebLinks(web).FirstOrDefault(l => Same(l.Text, target));
                if (link.Href != null)
                    return () => Screen.NativeWeb(web).ClickLink(link.Href);
            }
            foreach (var label in elements.OfType<Label>().Where(l => l.FormattedText != null))
            {
                var span = label.FormattedText.Spans.FirstOrDefault(s => Same(s.Text, target) && s.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                if (span != null)
                    return IsBlocked(label) ? throw Disabled(target) : Taps(span.GestureRecognizers, label);
            }
            var found = Match(elements, target);
            var blocked = false;
            foreach (var element in found.Skip(nth - 1))
            {
                var action = TapAction(element, out var isBlocked);
                if (action != null)
                    return action;
                blocked |= isBlocked;
            }
            if (blocked)
                throw Disabled(target);
            if (found.Count > 0)
                throw new InvalidOperationException($"Nothing takes a tap on '{target}'.");
            throw NotOnScreen(target);
        }

        /// <summary>What a tap on the element does: the nearest element from it outwards that takes taps.</summary>
        private static Action TapAction(Element element, out bool blocked)
        {
            blocked = false;
            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                var action = ActionOf(current);
                if (action == null)
                    continue;
                blocked = IsBlocked(current);
                return blocked ? null : action;
            }
            return null;
        }

        private static Action ActionOf(Element element)
        {
            switch (element)
            {
                case Button button:
                    return () => Click(button);
                case ImageButton imageButton:
                    return () => Click(imageButton);
                case CheckBox checkBox:
                    // Flips the Forms property directly rather than going through a click on the
                    // native control.
                    return () => checkBox.IsChecked = !checkBox.IsChecked;
                case Switch toggle:
                    return () => toggle.IsToggled = !toggle.IsToggled;
                case RadioButton radio:
                    return () => radio.IsChecked = true;
                case InputView _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return () => ((VisualElement)element).Focus();
                case Cell cell when cell.Parent is ListView list:
                    return RowTap(list, cell);
            }
            if (!(element is View view))
                return null;
            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired <= 1))
                return Taps(view.GestureRecognizers, view);
            var native = Platform.GetRenderer(view)?.View;
            if (native != null && nativeClick?.GetValue(native) != null)
                return () => native.PerformClick();
            var item = Screen.ItemOf(view);
            if (item != null && view.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
                return () => Select(items, item);
            return null;
        }

        private static void Click(IButtonController button)
        {
            // Pressed, released and clicked are sent back to back on the Forms button, with no
            // native touch event behind them.
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        private static Action Taps(IEnumerable<IGestureRecognizer> recognizers, View sender)
        {
            var taps = recognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
            // Fires each single-tap recognizer through its SendTapped method instead of a native
            // touch; recognizers that need two or more taps are left out.
            return () => taps.ForEach(t => sendTapped.Invoke(t, new object[] { sender }));
        }

        private static Action RowTap(ListView list, Cell cell)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                var index = items.IndexOf(cell);
                return index < 0 ? null : () => list.NotifyRowTapped(index, cell);
            }
            for (var group = 0; group < items.Count; group++)
            {
                var inGroup = items.GetGroup(group).IndexOf(cell);
                if (inGroup >= 0)
                    return () => list.NotifyRowTapped(group, inGroup, cell);
            }
            return null;
        }

        private static void Select(SelectableItemsView items, object item)
        {
            if (items.SelectionMode == SelectionMode.Single)
                items.SelectedItem = item;
            else if (items.SelectedItems.Contains(item))
                items.SelectedItems.Remove(item);
            else
                items.SelectedItems.Add(item);
        }

        /// <summary>A disabled element, one that lets taps through, or one inside such a container or a
        /// disabled list takes no tap.</summary>
        private static bool IsBlocked(Element element)
        {
            if (element is VisualElement visual && (!visual.IsEnabled || visual.InputTransparent))
                return true;
            if (element is Cell cell && !cell.IsEnabled)
                return true;
            for (var parent = element.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is VisualElement container && container.InputTransparent && (!(parent is Layout layout) || layout.CascadeInputTransparent))
                    return true;
                if (element is Cell && parent is ListView list && !list.IsEnabled)
                    return true;
            }
            return false;
        }

        private static (InputView Input, Action TapFirst) FindInput(string target, int nth = 1)
        {
            var elements = Screen.Walk(Root()).ToList();
            var input = elements.OfType<InputView>().Where(i => Keys(i).Any(k => Same(k, target))).Skip(nth - 1).FirstOrDefault();
            if (input != null)
                return (input, null);
            foreach (var element in Match(elements, target))
            {
                for (var container = element; container != null && !(container is Page); container = container.Parent)
                {
                    var held = Screen.Walk(container, true).Prepend(container).OfType<InputView>().ToList();
                    if (held.Count > 1)
                        break;
                    if (held.Count == 1)
                    {
                        if (--nth == 0)
                            return (held[0], IsShown(held[0]) ? null : TapAction(element, out _) ?? throw new InvalidOperationException($"The entry of '{target}' is hidden."));
                        break;
                    }
                }
            }
            throw NotOnScreen(target);
        }

        private static bool IsShown(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is VisualElement visual && !visual.IsVisible)
                    return false;
            }
            return true;
        }

        private static Action NativeTap(Activity activity, string target)
        {
            var views = Screen.NativeViews(activity.Window.DecorView, null, -1).Where(v => v.View is ATextView).ToList();
            var found = views.Where(v => Same(((ATextView)v.View).Text, target)).ToList();
            if (found.Count == 0)
                found = views.Where(v => Contains(((ATextView)v.View).Text, target)).ToList();
            foreach (var (view, list, position) in found)
            {
                if (list != null)
                    return () => list.PerformItemClick(view, position, list.Adapter.GetItemId(position));
                for (var current = view; current != null; current = current.Parent as AView)
                {
                    if (nativeClick?.GetValue(current) != null)
                    {
                        var clicked = current;
                        return () => clicked.PerformClick();
                    }
                }
            }
            throw found.Count > 0 ? new InvalidOperationException($"Nothing takes a tap on '{target}'.") : NotOnScreen(target);
        }

        // Matching

        /// <summary>The elements showing the text or named so: exact matches, else those containing it
        /// (when that is one text; several are listed for the user to choose).</summary>
        private static List<Element> Match(List<Element> elements, string target)
        {
            var exact = elements.Where(e => Keys(e).Any(k => Same(k, target))).ToList();
            if (exact.Count > 0)
                return exact;
            var partial = elements.Where(e => Keys(e).Any(k => Contains(k, target))).ToList();
            var texts = partial.Select(e => Keys(e).First(k => Contains(k, target))).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (texts.Count > 1)
                throw new ArgumentException($"'{target}' could be: " + string.Join(", ", texts.Take(8).Select(t => "'" + t + "'")) + ".");
            return partial;
        }

        /// <summary>What the user may call an element by: its name and the texts it shows.</summary>
        private static IEnumerable<string> Keys(Element element)
        {
            switch (element)
            {
                case Label label:
                    yield return Screen.TextOf(label);
                    break;
                case Button button:
                    yield return button.Text;
                    break;
                case ImageButton imageButton:
                    yield return (imageButton.Source as FileImageSource)?.File;
                    break;
                case Image image:
                    yield return (image.Source as FileImageSource)?.File;
                    break;
                case Entry entry:
                    yield return entry.Placeholder;
                    break;
                case Editor editor:
                    yield return editor.Placeholder;
                    break;
                case SearchBar searchBar:
                    yield return searchBar.Placeholder;
                    break;
                case Picker picker:
                    yield return picker.Title;
                    break;
                case RadioButton radio:
                    yield return radio.Content as string;
                    break;
                case TextCell cell:
                    yield return cell.Text;
                    break;
            }
            yield return Screen.NameOf(element);
        }

        private static bool Same(string text, string target) =>
            text != null && string.Equals(Normal(text), Normal(target), StringComparison.OrdinalIgnoreCase);

        private static bool Contains(string text, string target) =>
            text != null && Normal(text).IndexOf(Normal(target), StringComparison.OrdinalIgnoreCase) >= 0;

        private static string Normal(string text) => string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));

        private static Exception NotOnScreen(string target) => new ArgumentException($"Nothing called '{target}' on the screen.");

        private static Exception Disabled(string target) => new InvalidOperationException($"'{target}' is disabled.");
    }
}
