// Stand-in for Xamarin.Forms.Platform.Android (the Forms Android platform, only in the MonoAndroid
// build of the package): the headless platform that shows the application's pages. It does what the
// Android platform does for the app's code, without drawing: it sends Appearing and Disappearing as
// pages come and go (main page, modal pages, popups, navigation and tab changes), makes a renderer for
// every element of a shown page and of a list row the user touches (the registered custom renderer, or
// a plain one) so custom renderers and platform effects run, and lays root pages out on the 360 x 780 screen.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        private static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        private static readonly HashSet<Page> appeared = new HashSet<Page>();
        private static readonly HashSet<Page> layoutQueued = new HashSet<Page>();
        private static Application application;
        private static Context context;
        private static bool laying;

        /// <summary>The renderer made for a shown element, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            lock (renderers)
                return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        internal static void LoadApplication(Context activity, Application app)
        {
            context = activity;
            Application.Current = app;
            if (application == app)
                return;
            if (application != null)
                Unload();
            application = app;
            app.PageAppearing += OnPageAppearing;
            app.PageDisappearing += OnPageDisappearing;
            app.PropertyChanging += OnApplicationPropertyChanging;
            app.PropertyChanged += OnApplicationPropertyChanged;
            app.ModalPushing += OnModalPushing;
            app.ModalPushed += OnModalPushed;
            app.ModalPopped += OnModalPopped;
            app.DescendantAdded += OnDescendantAdded;
            app.DescendantRemoved += OnDescendantRemoved;
            if (app.MainPage != null)
                Show(app.MainPage);
        }

        /// <summary>The back key: the top modal page handles it or is popped; else the main page may handle it.</summary>
        internal static bool SendBackPressed()
        {
            var mainPage = application?.MainPage;
            if (mainPage == null)
                return false;
            var modal = mainPage.Navigation.ModalStack.LastOrDefault();
            if (modal == null)
                return mainPage.SendBackButtonPressed();
            if (!modal.SendBackButtonPressed())
                mainPage.Navigation.PopModalAsync();
            return true;
        }

        private static void Unload()
        {
            var app = application;
            app.PageAppearing -= OnPageAppearing;
            app.PageDisappearing -= OnPageDisappearing;
            app.PropertyChanging -= OnApplicationPropertyChanging;
            app.PropertyChanged -= OnApplicationPropertyChanged;
            app.ModalPushing -= OnModalPushing;
            app.ModalPushed -= OnModalPushed;
            app.ModalPopped -= OnModalPopped;
            app.DescendantAdded -= OnDescendantAdded;
            app.DescendantRemoved -= OnDescendantRemoved;
            List<VisualElement> shown;
            lock (renderers)
                shown = renderers.Keys.ToList();
            foreach (var element in shown)
                DetachOne(element);
            appeared.Clear();
        }

        private static void Show(Page page)
        {
            Attach(page);
            page.SendAppearing();
            if (page.Parent is Application)
                LayoutRoot(page);
        }

        private static Page TopPage()
        {
            var mainPage = application.MainPage;
            return mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
        }

        private static void Attach(Element element)
        {
            if (element is VisualElement visualElement)
                AttachOne(visualElement);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
        }

        private static void AttachOne(VisualElement element)
        {
            lock (renderers)
            {
                if (renderers.ContainsKey(element))
                    return;
            }
            element.IsPlatformEnabled = true;
            try
            {
                var rendererContext = context ?? global::Android.App.Application.Context;
                var type = Internals.Registrar.Registered.GetHandlerTypeForObject(element);
                var renderer = type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type)
                    ? (IVisualElementRenderer)Activator.CreateInstance(type, rendererContext)
                    : new DefaultRenderer(rendererContext);
                lock (renderers)
                    renderers[element] = renderer;
                renderer.SetElement(element);
            }
            catch (Exception e)
            {
                // An exception thrown while making or setting up a renderer is caught here and
                // handed to HostDevice.ReportCrash, and the element stays without a renderer. A
                // failing constructor reaches this catch wrapped by Activator.CreateInstance, so
                // the inner exception is passed on. In Forms the exception is not caught by the
                // platform and escapes from the renderer creation.
                HostDevice.ReportCrash(e.InnerException ?? e);
            }
            if (element is IPageContainer<Page>)
            {
                element.PropertyChanging += OnContainerPropertyChanging;
                element.PropertyChanged += OnContainerPropertyChanged;
            }
        }

        /// <summary>A list row's views get renderers, as the list's adapter makes them for a shown row.</summary>
        internal static void AttachRow(ViewCell cell)
        {
            if (cell.View != null && GetRenderer(cell.View) == null)
                Attach(cell.View);
        }

        private static void Detach(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Detach(child);
            if (element is VisualElement visualElement)
                DetachOne(visualElement);
        }

        private static void DetachOne(VisualElement element)
        {
            IVisualElementRenderer renderer;
            lock (renderers)
            {
                if (!renderers.TryGetValue(element, out renderer))
                    return;
                renderers.Remove(element);
            }
            element.PropertyChanging -= OnContainerPropertyChanging;
            element.PropertyChanged -= OnContainerPropertyChanged;
            if (element is Page page)
            {
                appeared.Remove(page);
                page.PropertyChanged -= OnRootPropertyChanged;
                page.MeasureInvalidated -= OnRootMeasureInvalidated;
            }
            try
            {
                renderer.Dispose();
            }
            catch (Exception e)
            {
                HostDevice.ReportCrash(e);
            }
        }

        private static void LayoutRoot(Page page)
        {
            page.PropertyChanged -= OnRootPropertyChanged;
            page.PropertyChanged += OnRootPropertyChanged;
            page.MeasureInvalidated -= OnRootMeasureInvalidated;
            page.MeasureInvalidated += OnRootMeasureInvalidated;
            DoLayout(page);
        }

        private static void DoLayout(Page page)
        {
            var screen = Device.Info.ScaledScreenSize;
            var bounds = new Rectangle(0, 0, screen.Width, screen.Height);
            laying = true;
            try
            {
                if (page.Bounds == bounds)
                    page.ForceLayout();
                else
                    page.Layout(bounds);
            }
            catch (Exception e)
            {
                HostDevice.ReportCrash(e);
            }
            finally
            {
                laying = false;
            }
        }

        private static void OnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        private static void OnPageAppearing(object sender, Page page)
        {
            appeared.Add(page);
            if (GetRenderer(page) == null)
            {
                OnUiThread(() =>
                {
                    Attach(page);
                    if (page.Parent is Application)
                        LayoutRoot(page);
                });
            }
        }

        private static void OnPageDisappearing(object sender, Page page) => appeared.Remove(page);

        private static void OnApplicationPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                application.MainPage?.SendDisappearing();
        }

        private static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                Show(application.MainPage);
        }

        private static void OnModalPushing(object sender, ModalPushingEventArgs e) => TopPage()?.SendDisappearing();

        private static void OnModalPushed(object sender, ModalPushedEventArgs e) => Show(e.Modal);

        private static void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            e.Modal.SendDisappearing();
            TopPage()?.SendAppearing();
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement element && e.Element.Parent is VisualElement parent && GetRenderer(parent) != null)
                AttachOne(element);
        }

        private static void OnDescendantRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement element)
                DetachOne(element);
        }

        private static void OnContainerPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" && sender is Page container && appeared.Contains(container))
                ((IPageContainer<Page>)container).CurrentPage?.SendDisappearing();
        }

        private static void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentPage" || !(sender is Page container) || !appeared.Contains(container))
                return;
            var current = ((IPageContainer<Page>)container).CurrentPage;
            if (current == null)
                return;
            Attach(current);
            current.SendAppearing();
        }

        private static void OnRootPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var page = (Page)sender;
            if (e.PropertyName == nameof(Element.Parent) && page.Parent == null)
                Detach(page);
        }

        /// <summary>A root page whose content changed size is laid out again, once, after the change.</summary>
        private static void OnRootMeasureInvalidated(object sender, EventArgs e)
        {
            var page = (Page)sender;
            if (laying || !layoutQueued.Add(page))
                return;
            Looper.MainLooper.Post(() =>
            {
                layoutQueued.Remove(page);
                if (page.Parent is Application)
                    DoLayout(page);
            });
        }
    }
}
