// Stand-in for Mono.Android's Android.Views (the Android host, not available here): a native view
// tree without drawing. Views keep what is set on them; clicks are performed by the device. A layout
// resource (SetContentView, LayoutInflater) is not read from XML: its views are made on first
// FindViewById, of the type asked for, so the device can read and tap them afterwards.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private int backgroundResource;

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public Drawable Background { get; set; }

        public bool ClipToOutline { get; set; }

        public Context Context { get; }

        public int Height { get; private set; }

        public int Id { get; set; }

        public ViewOutlineProvider OutlineProvider { get; set; }

        public IViewParent Parent { get; internal set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public float TranslationZ { get; set; }

        public ViewStates Visibility { get; set; }

        public int Width { get; private set; }

        public IBinder WindowToken => null;

        public float Z { get; private set; }

        /// <summary>What a click does when no Click handler is set (a dialog button closes its dialog).</summary>
        internal Action DefaultClick { get; set; }

        public void ClearFocus()
        {
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        /// <summary>
        /// When no view has the id, one of type T is made in the first layout resource view found
        /// below, where Android returns null; with no such view, null results.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => (T)(FindViewById(id) ?? FindLayoutResource()?.Create(typeof(T), id));

        public void Layout(int l, int t, int r, int b)
        {
            // Only a change of width or height counts as changed; Android also counts a move with
            // the same size.
            var changed = r - l != Width || b - t != Height;
            Width = r - l;
            Height = b - t;
            OnLayout(changed, l, t, r, b);
        }

        /// <summary>
        /// Empty here: no measured size is set and no OnMeasure runs, as they would on Android.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public bool PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
            else
                DefaultClick?.Invoke();
            // True is returned even with no Click handler; Android returns true only when a
            // listener ran.
            return true;
        }

        public bool PerformLongClick()
        {
            LongClick?.Invoke(this, new LongClickEventArgs(true));
            // The result is whether any handler is attached, whatever it sets in Handled; Android
            // returns the listener's own result.
            return LongClick != null;
        }

        /// <summary>
        /// Only the id is stored and Background is left as it was; Android loads the drawable and
        /// makes it the background.
        /// </summary>
        public void SetBackgroundResource(int resid) => backgroundResource = resid;

        public void SetZ(float z) => Z = z;

        internal virtual LayoutResourceView FindLayoutResource() => null;

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public interface IViewParent : IJavaObject
    {
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// The layout parameters are dropped here; Android stores them on the child.
        /// </summary>
        public void AddView(View child, LayoutParams @params) => AddView(child);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
            }
        }

        public override View FindViewById(int id) =>
            base.FindViewById(id) ?? children.Select(child => child.FindViewById(id)).FirstOrDefault(view => view != null);

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        internal void RemoveAllViews()
        {
            foreach (var child in children.ToList())
                RemoveView(child);
        }

        internal override LayoutResourceView FindLayoutResource() =>
            children.Select(child => child.FindLayoutResource()).FirstOrDefault(layout => layout != null);

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);
    }

    /// <summary>The views of one layout resource, made as they are first looked up.</summary>
    internal sealed class LayoutResourceView : FrameLayout
    {
        public LayoutResourceView(Context context, int layoutId) : base(context)
        {
            LayoutId = layoutId;
        }

        public int LayoutId { get; }

        public View Create(Type viewType, int id)
        {
            var view = (View)Activator.CreateInstance(viewType, Context);
            view.Id = id;
            AddView(view);
            return view;
        }

        internal override LayoutResourceView FindLayoutResource() => this;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new LayoutResourceView(context, resource);
            if (attachToRoot)
                root?.AddView(view);
            return view;
        }
    }

    /// <summary>An activity's window: the decor view holds the content view (android.R.id.content).</summary>
    public class Window : Java.Lang.Object
    {
        private readonly FrameLayout content;

        internal Window(Context context)
        {
            var decor = new FrameLayout(context);
            content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(content);
            DecorView = decor;
        }

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView { get; }

        internal void SetContentView(int layoutResID)
        {
            content.RemoveAllViews();
            content.AddView(new LayoutResourceView(content.Context, layoutResID));
        }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public static readonly WindowManager Instance = new WindowManager();

        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public enum LayoutInDisplayCutoutMode
    {
        Default = 0,
        ShortEdges = 1,
        Never = 2,
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 0x2000,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = int.MinValue,
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public static ViewOutlineProvider Background { get; } = new BackgroundOutline();

        public abstract void GetOutline(View view, Outline outline);

        private sealed class BackgroundOutline : ViewOutlineProvider
        {
            /// <summary>
            /// The view's full size is always used with no corner radius; Android takes the outline
            /// from the background drawable.
            /// </summary>
            public override void GetOutline(View view, Outline outline) => outline.SetRoundRect(0, 0, view.Width, view.Height, 0);
        }
    }

    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture)
        {
        }

        internal Surface()
        {
        }
    }

    /// <summary>Its surface becomes available (listener called on the UI thread) once a listener is set.</summary>
    public class TextureView : View
    {
        private ISurfaceTextureListener listener;

        public TextureView(Context context) : base(context)
        {
        }

        public SurfaceTexture SurfaceTexture { get; private set; }

        public ISurfaceTextureListener SurfaceTextureListener
        {
            get => listener;
            set
            {
                listener = value;
                // Each time the listener is set, availability is posted again with the current
                // size, zero before Layout; Android reports it once, when the view is attached to
                // a hardware-accelerated window.
                Looper.MainLooper.Post(() =>
                {
                    SurfaceTexture = SurfaceTexture ?? new SurfaceTexture();
                    listener?.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
                });
            }
        }

        public interface ISurfaceTextureListener : IJavaObject
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>There is no soft keyboard here, so hiding it always succeeds.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        public void HideSoftInputFromInputMethod(IBinder token, HideSoftInputFlags flags)
        {
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
    }
}

namespace Android.InputMethodServices
{
    public class InputMethodService : Android.App.Service
    {
        public void RequestHideSelf(Android.Views.InputMethods.HideSoftInputFlags flags)
        {
        }
    }
}
