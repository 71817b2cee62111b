// Stand-in for Xamarin.Forms.Platform.Android (the Forms Android platform, only in the MonoAndroid
// build of the package): renderer and effect base classes. A renderer is made for each element the
// headless platform shows (see Platform), gets OnElementChanged and the element's property changes,
// and hosts the element's platform effects; nothing is drawn.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.CardView.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Internal;
using AColor = Android.Graphics.Color;
using ARelativeLayout = Android.Widget.RelativeLayout;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public class FormsViewGroup : ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, r - l, b - t);
        }
    }

    /// <summary>Follows one element: its property changes, focus requests and bounds; hosts its effects.</summary>
    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        /// <summary>The native view an effect gets as its Control.</summary>
        internal virtual AView EffectControl => null;

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Detach();
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                element.FocusChangeRequested += OnFocusChangeRequested;
                element.SizeChanged += OnElementSizeChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
                element.EffectControlProvider = this;
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(EffectControl);
            }
        }

        /// <summary>A renderer disposed of lets go of its element without an element change.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Detach();
                Element = null;
            }
            base.Dispose(disposing);
        }

        private void Detach()
        {
            if (Element == null)
                return;
            Element.PropertyChanged -= OnElementPropertyChanged;
            Element.FocusChangeRequested -= OnFocusChangeRequested;
            Element.SizeChanged -= OnElementSizeChanged;
            Element.EffectControlProvider = null;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>The element takes focus whenever it asks (there is no keyboard to open).</summary>
        protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            e.Result = true;
            SetFocused(e.Focus);
        }

        protected void SetFocused(bool focused) => Element?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        private void OnElementSizeChanged(object sender, EventArgs e)
        {
            var bounds = Element.Bounds;
            Layout((int)Context.ToPixels(bounds.X), (int)Context.ToPixels(bounds.Y), (int)Context.ToPixels(bounds.Right), (int)Context.ToPixels(bounds.Bottom));
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView EffectControl => Control;

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
                AddView(control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>The renderer of an element no renderer is registered for; entries get an EditText, labels a
    /// TextView and buttons a Button as their native control, for effects to work on.</summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        private AView control;

        public DefaultRenderer(Context context) : base(context)
        {
        }

        internal override AView EffectControl => control;

        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e)
        {
            if (e.NewElement == null || control != null)
                return;
            if (e.NewElement is InputView || e.NewElement is SearchBar)
                control = new EditText(Context);
            else if (e.NewElement is Label)
                control = new TextView(Context);
            else if (e.NewElement is Button)
                control = new global::Android.Widget.Button(Context);
            if (control != null)
                AddView(control);
        }
    }

    /// <summary>Hosts a native web view that loads the element's URL source and reports the navigation.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var webView = new AWebView(Context);
                webView.SetWebViewClient(new FormsWebViewClient(this));
                SetNativeControl(webView);
            }
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        private void Load()
        {
            if (Element.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Control.LoadUrl(source.Url);
        }

        private sealed class FormsWebViewClient : WebViewClient
        {
            private readonly WebViewRenderer renderer;

            public FormsWebViewClient(WebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override void OnPageFinished(AWebView view, string url) =>
                renderer.Element?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));

            public override void OnPageStarted(AWebView view, string url, global::Android.Graphics.Bitmap favicon)
            {
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                renderer.Element?.SendNavigating(args);
                if (args.Cancel)
                    view.StopLoading();
            }
        }
    }

    /// <summary>Shows the date dialog when the element is focused or its field tapped; closes it on unfocus.</summary>
    public abstract class DatePickerRendererBase<TControl> : ViewRenderer<DatePicker, TControl> where TControl : AView
    {
        private DatePickerDialog dialog;

        protected DatePickerRendererBase(Context context) : base(context)
        {
        }

        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day) =>
            new DatePickerDialog(Context, (s, e) => Element.Date = e.Date, year, month, day);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dialog?.Dismiss();
            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateNativeControl());
                if (Control != null)
                    Control.Click += (s, a) => Element?.Focus();
            }
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            e.Result = true;
            if (e.Focus)
            {
                if (dialog == null || !dialog.IsShowing)
                {
                    var date = Element.Date;
                    dialog = CreateDatePickerDialog(date.Year, date.Month - 1, date.Day);
                    dialog.DismissEvent += (s, a) => SetFocused(false);
                    dialog.Show();
                }
                SetFocused(true);
            }
            else
            {
                SetFocused(false);
                dialog?.Dismiss();
            }
        }
    }

    public class DatePickerRenderer : DatePickerRendererBase<EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    /// <summary>Shows the time dialog when the element is focused or its field tapped; closes it on unfocus.</summary>
    public abstract class TimePickerRendererBase<TControl> : ViewRenderer<TimePicker, TControl> where TControl : AView
    {
        private TimePickerDialog dialog;

        protected TimePickerRendererBase(Context context) : base(context)
        {
        }

        protected virtual TimePickerDialog CreateTimePickerDialog(int hours, int minutes) =>
            new TimePickerDialog(Context, (s, e) => Element.Time = new TimeSpan(e.HourOfDay, e.Minute, 0), hours, minutes, false);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                dialog?.Dismiss();
            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateNativeControl());
                if (Control != null)
                    Control.Click += (s, a) => Element?.Focus();
            }
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            e.Result = true;
            if (e.Focus)
            {
                if (dialog == null || !dialog.IsShowing)
                {
                    dialog = CreateTimePickerDialog(Element.Time.Hours, Element.Time.Minutes);
                    dialog.DismissEvent += (s, a) => SetFocused(false);
                    dialog.Show();
                }
                SetFocused(true);
            }
            else
            {
                SetFocused(false);
                dialog?.Dismiss();
            }
        }
    }

    public class TimePickerRenderer : TimePickerRendererBase<EditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor(Channel(self.R), Channel(self.G), Channel(self.B), self.IsDefault ? 255 : Channel(self.A));

        private static int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context self, double dp) =>
            (float)Math.Round(dp * self.Resources.DisplayMetrics.Density);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>A frame as a card view: the card is its own control, with a rounded background.</summary>
    public class FrameRenderer : CardView, IVisualElementRenderer, IEffectControlProvider
    {
        public FrameRenderer(Context context) : base(context)
        {
            Background = new GradientDrawable();
        }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        protected CardView Control => this;

        protected Frame Element { get; private set; }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.EffectControlProvider = null;
            }
            Element = (Frame)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<Frame>(oldElement, Element));
            if (Element != null)
                Element.EffectControlProvider = this;
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                ((IVisualElementRenderer)this).SetElement(null);
            base.Dispose(disposing);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>Bottom tabs, built as the Android one is: child 0 is a RelativeLayout holding the page
    /// area and the BottomNavigationView, whose menu view has one item per tab (icon, then a
    /// BaselineLayout with the small and large labels). Tapping an item selects its page.</summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && ChildCount == 0)
                AddView(BuildTabs(e.NewElement));
        }

        private ARelativeLayout BuildTabs(TabbedPage tabbedPage)
        {
            var menu = new BottomNavigationMenuView(Context);
            foreach (var page in tabbedPage.Children)
            {
                var labels = new BaselineLayout(Context);
                labels.AddView(new TextView(Context) { Text = page.Title });
                labels.AddView(new TextView(Context) { Text = page.Title });
                var item = new BottomNavigationItemView(Context);
                item.AddView(new ImageView(Context));
                item.AddView(labels);
                item.Click += (s, a) => tabbedPage.CurrentPage = page;
                menu.AddView(item);
            }
            var navigation = new BottomNavigationView(Context);
            navigation.AddView(menu);
            var root = new ARelativeLayout(Context);
            root.AddView(new FrameLayout(Context));
            root.AddView(navigation);
            return root;
        }
    }
}
