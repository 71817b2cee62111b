/*
 * Replaces the renderer of every Xamarin.Forms WebView so that multiple-window support on the
 * native WebView is turned off whenever an element is attached. Links asking for a new window then
 * load in the same view.
 */
using Android.Content;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(WebViewFixRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class WebViewFixRenderer : WebViewRenderer
    {
        public WebViewFixRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Control.Settings.SetSupportMultipleWindows(false);
            }
        }
    }
}
