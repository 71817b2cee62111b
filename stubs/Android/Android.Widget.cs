// Stand-in for Mono.Android's Android.Widget and Android.Text (the Android host, not available
// here): the widgets the head uses, keeping their state for the device to read; toasts (recorded
// by the host device) and RemoteViews (a home-screen widget's content, recorded per view id).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Every child is laid out over the whole frame, from (0, 0) to the frame's own size (l =
        /// 10, r = 110 gives a width of 100). Unlike Android's FrameLayout, no gravity, margin or
        /// padding is applied, and children are not measured first.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, r - l, b - t);
        }
    }

    public class LinearLayout : FrameLayout
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : FrameLayout
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Graphics.Color TextColor { get; private set; }

        public void SetText(string text, BufferType type) => Text = text;

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        private IInputFilter[] filters = new IInputFilter[0];

        public EditText(Context context) : base(context)
        {
        }

        public InputTypes InputType { get; set; }

        public IInputFilter[] GetFilters() => filters;

        public void SetFilters(IInputFilter[] filters) => this.filters = filters;
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DateTime DateTime { get; private set; }

        /// <summary>Month counts from 0, as on Android.</summary>
        public void UpdateDate(int year, int month, int dayOfMonth) => DateTime = new DateTime(year, month + 1, dayOfMonth);
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public long Id { get; }

            public AdapterView Parent { get; }

            public int Position { get; }

            public View View { get; }
        }
    }

    /// <summary>The device reads its rows through Adapter.GetView and taps one with PerformItemClick.</summary>
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter { get; set; }

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        /// <summary>
        /// Lays out nothing. Unlike Android's ListView, no row views are made from the adapter or
        /// added as children, so a row exists only when GetView is called directly.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A shown toast is added to HostDevice.Toasts.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored. Show records the text, and nothing is drawn or
        /// timed out, unlike Android, which shows the toast for a short or long period.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => HostDevice.AddToast(text);
    }

    /// <summary>A home-screen widget's content: what each call set, kept per view id for the device.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        private readonly Dictionary<int, PendingIntent> clickIntents = new Dictionary<int, PendingIntent>();
        private readonly Dictionary<int, int> emptyViews = new Dictionary<int, int>();
        private readonly Dictionary<int, Intent> fillInIntents = new Dictionary<int, Intent>();
        private readonly Dictionary<int, int> images = new Dictionary<int, int>();
        private readonly Dictionary<int, Intent> remoteAdapters = new Dictionary<int, Intent>();
        private readonly Dictionary<int, PendingIntent> templates = new Dictionary<int, PendingIntent>();
        private readonly Dictionary<int, string> texts = new Dictionary<int, string>();
        private readonly Dictionary<int, ViewStates> visibilities = new Dictionary<int, ViewStates>();

        /// <summary>
        /// Each setter keeps only the latest value per view id, instead of the list of actions that
        /// Android replays in order on the real views. The read-only maps below are not part of
        /// Android's class.
        /// </summary>
        public RemoteViews(string packageName, int layoutId)
        {
            Package = packageName;
            LayoutId = layoutId;
        }

        public IReadOnlyDictionary<int, PendingIntent> ClickIntents => clickIntents;

        public IReadOnlyDictionary<int, int> EmptyViews => emptyViews;

        public IReadOnlyDictionary<int, Intent> FillInIntents => fillInIntents;

        public IReadOnlyDictionary<int, int> ImageResources => images;

        public int LayoutId { get; }

        public string Package { get; }

        public IReadOnlyDictionary<int, PendingIntent> PendingIntentTemplates => templates;

        public IReadOnlyDictionary<int, Intent> RemoteAdapters => remoteAdapters;

        public IReadOnlyDictionary<int, string> Texts => texts;

        public IReadOnlyDictionary<int, ViewStates> Visibilities => visibilities;

        /// <summary>Only "setText" (a TextView's text) is understood.</summary>
        public void SetCharSequence(int viewId, string methodName, string value)
        {
            if (methodName == "setText")
                texts[viewId] = value;
        }

        public void SetEmptyView(int viewId, int emptyViewId) => emptyViews[viewId] = emptyViewId;

        public void SetImageViewResource(int viewId, int srcId) => images[viewId] = srcId;

        public void SetOnClickFillInIntent(int viewId, Intent fillInIntent) => fillInIntents[viewId] = fillInIntent;

        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) => clickIntents[viewId] = pendingIntent;

        public void SetPendingIntentTemplate(int viewId, PendingIntent pendingIntentTemplate) => templates[viewId] = pendingIntentTemplate;

        public void SetRemoteAdapter(int viewId, Intent intent) => remoteAdapters[viewId] = intent;

        public void SetTextViewText(int viewId, string text) => texts[viewId] = text;

        public void SetViewVisibility(int viewId, ViewStates visibility) => visibilities[viewId] = visibility;
    }

    /// <summary>Gives a widget's collection view its rows (see HostDevice.GetWidgetRows).</summary>
    public abstract class RemoteViewsService : Service
    {
        public abstract IRemoteViewsFactory OnGetViewFactory(Intent intent);

        public interface IRemoteViewsFactory : IJavaObject
        {
            int Count { get; }

            bool HasStableIds { get; }

            RemoteViews LoadingView { get; }

            int ViewTypeCount { get; }

            long GetItemId(int position);

            RemoteViews GetViewAt(int position);

            void OnCreate();

            void OnDataSetChanged();

            void OnDestroy();
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        TextFlagCapCharacters = 0x1000,
    }

    public interface IInputFilter : IJavaObject
    {
    }

    /// <summary>
    /// Filters nothing here: Android's InputFilterAllCaps upper-cases typed text, but this class
    /// has no filter method.
    /// </summary>
    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
    {
    }
}
