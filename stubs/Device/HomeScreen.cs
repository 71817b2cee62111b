// Stand-in for the phone's home screen (part of the device stand-in): the app's widgets as the launcher
// shows them. What a widget's RemoteViews set is laid out on its layout resource (the app's layout files,
// copied beside the device), so a view shows only when it and the views around it are visible, and an
// empty view only while its list has no rows; a list shows the rows the app's RemoteViewsService makes.
// The user taps a widget's row or button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using ViewStates = Android.Views.ViewStates;

namespace Phone
{
    public static class HomeScreen
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly string resources = Path.Combine(AppContext.BaseDirectory, "res");
        private static Dictionary<string, int> ids;
        private static Dictionary<int, string> layoutNames;
        private static Dictionary<string, string> strings;

        internal static void Write(List<string> lines)
        {
            foreach (var widget in HostDevice.Widgets.OrderBy(w => w.Key))
            {
                lines.Add($"(widget {widget.Key})");
                if (widget.Value == null)
                    continue;
                foreach (var (text, _) in Shown(widget.Key, widget.Value))
                    lines.Add("  " + text);
            }
        }

        /// <summary>Taps the widget row or button that shows the text (or has that view name).</summary>
        internal static string Tap(string target)
        {
            var shown = HostDevice.Widgets.Where(w => w.Value != null).SelectMany(w => Shown(w.Key, w.Value)).Where(s => s.Tap != null).ToList();
            if (shown.Count == 0)
                throw new InvalidOperationException("No widget shows anything to tap ('widget add' puts one on the home screen).");
            var hit = shown.FirstOrDefault(s => Same(s.Text, target)).Tap
                ?? shown.FirstOrDefault(s => s.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0).Tap
                ?? throw new ArgumentException($"No widget shows '{target}' to tap.");
            hit();
            return null;
        }

        /// <summary>The lines a widget shows, each with what a tap on it does (or null).</summary>
        private static IEnumerable<(string Text, Action Tap)> Shown(int widgetId, RemoteViews views)
        {
            var layout = Layout(views.LayoutId);
            if (layout == null)
            {
                foreach (var text in views.Texts.Values.Where(t => !string.IsNullOrEmpty(t)))
                    yield return (text, null);
                yield break;
            }
            var rows = views.RemoteAdapters.Keys.ToDictionary(id => id, id => HostDevice.GetWidgetRows(widgetId, id));
            foreach (var view in layout.DescendantsAndSelf())
            {
                if (!IsVisible(view, views, rows))
                    continue;
                var id = IdOf(view);
                if (rows.TryGetValue(id, out var listRows))
                {
                    for (var i = 0; i < listRows.Count; i++)
                    {
                        var position = i;
                        yield return ("- " + RowText(listRows[i]), () => HostDevice.TapWidgetRow(widgetId, id, position));
                    }
                    continue;
                }
                var isButton = view.Name.LocalName == "Button";
                if (!views.Texts.TryGetValue(id, out var shown))
                    shown = Resolve((string)view.Attribute(android + "text"));
                Action tap = null;
                if (id != 0 && views.ClickIntents.ContainsKey(id))
                    tap = () => HostDevice.TapWidget(widgetId, id);
                if (string.IsNullOrEmpty(shown) && tap != null)
                    shown = NameOf(view);
                if (!string.IsNullOrEmpty(shown))
                    yield return (isButton || tap != null ? "[" + shown + "]" : shown, tap);
            }
        }

        private static string RowText(RemoteViews row)
        {
            var layout = Layout(row.LayoutId);
            var texts = layout == null
                ? row.Texts.Values
                : layout.DescendantsAndSelf().Where(v => IsVisible(v, row, null) && row.Texts.ContainsKey(IdOf(v))).Select(v => row.Texts[IdOf(v)]);
            return string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>Shown when it and every view around it are visible (as set, else as the layout says);
        /// a list with an empty view shows it instead of the list while it has no rows.</summary>
        private static bool IsVisible(XElement view, RemoteViews views, Dictionary<int, IReadOnlyList<RemoteViews>> rows)
        {
            foreach (var current in view.AncestorsAndSelf())
            {
                var id = IdOf(current);
                var state = id != 0 && views.Visibilities.TryGetValue(id, out var set)
                    ? set
                    : (string)current.Attribute(android + "visibility") == "gone" ? ViewStates.Gone
                    : (string)current.Attribute(android + "visibility") == "invisible" ? ViewStates.Invisible
                    : ViewStates.Visible;
                if (state != ViewStates.Visible)
                    return false;
                if (rows == null || id == 0)
                    continue;
                foreach (var empty in views.EmptyViews)
                {
                    var count = rows.TryGetValue(empty.Key, out var listRows) ? listRows.Count : 0;
                    if ((empty.Value == id && count > 0) || (empty.Key == id && count == 0))
                        return false;
                }
            }
            return true;
        }

        private static XElement Layout(int layoutId)
        {
            Load();
            if (!layoutNames.TryGetValue(layoutId, out var name))
                return null;
            var path = Path.Combine(resources, "layout", name + ".xml");
            return File.Exists(path) ? XDocument.Load(path).Root : null;
        }

        private static int IdOf(XElement view)
        {
            var id = (string)view.Attribute(android + "id");
            return id != null && ids.TryGetValue(id.Substring(id.IndexOf('/') + 1), out var value) ? value : 0;
        }

        private static string NameOf(XElement view)
        {
            var id = (string)view.Attribute(android + "id");
            return id?.Substring(id.IndexOf('/') + 1);
        }

        private static string Resolve(string text) =>
            text != null && text.StartsWith("@string/", StringComparison.Ordinal)
                ? strings.TryGetValue(text.Substring(8), out var value) ? value : null
                : text;

        /// <summary>Reads the ids and layouts from the app's Resource class and its strings file.</summary>
        private static void Load()
        {
            if (ids != null)
                return;
            var types = Program.AppTypes().Where(t => t.DeclaringType?.Name == "Resource").ToList();
            ids = Constants(types.FirstOrDefault(t => t.Name == "Id")).ToDictionary(c => c.Key, c => c.Value);
            layoutNames = new Dictionary<int, string>();
            foreach (var layout in Constants(types.FirstOrDefault(t => t.Name == "Layout")))
                layoutNames[layout.Value] = layout.Key;
            var stringsFile = Path.Combine(resources, "values", "strings.xml");
            strings = File.Exists(stringsFile)
                ? XDocument.Load(stringsFile).Root.Elements("string").ToDictionary(s => (string)s.Attribute("name"), s => s.Value)
                : new Dictionary<string, string>();
        }

        private static IEnumerable<KeyValuePair<string, int>> Constants(Type type) =>
            type == null
                ? Enumerable.Empty<KeyValuePair<string, int>>()
                : type.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)).Select(f => new KeyValuePair<string, int>(f.Name, (int)f.GetRawConstantValue()));

        private static bool Same(string text, string target) => string.Equals(text.Trim('[', ']', '-', ' '), target.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
