/*
 * Android renderer for ChatbotWV. On first attach it enables JavaScript, lets scripts open
 * windows, turns off multiple-window support and installs WVClient. WVClient hands every URL the
 * page tries to load to the ChatbotWV's OnLinkClicked and keeps the WebView from loading it. It
 * also reports each finished page back to the Forms element as a successful Navigated event.
 */
using Android.Content;
using Android.Media;
using Android.Webkit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvmeZa;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(ChatbotWV), typeof(ChatbotWVRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class ChatbotWVRenderer : WebViewRenderer
    {
        /// <summary>
        /// Set once the client is installed, so a later element change on the same renderer does
        /// not set it up again.
        /// </summary>
        private bool isInitialized;
        public ChatbotWVRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (Control != null && !isInitialized )
            {
                if(e.NewElement is ChatbotWV  chatbotWV)
                {
                    isInitialized = true;

                    Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    Control.Settings.JavaScriptEnabled = true;
                    Control.Settings.SetSupportMultipleWindows(false);

                    Control.SetWebViewClient(new WVClient(chatbotWV, this));
                }
            }
        }
    }

    internal class WVClient : WebViewClient
    {
        private readonly ChatbotWV _hybridWebView;
        private readonly WebViewRenderer _renderer;

        public WVClient(ChatbotWV webView, WebViewRenderer renderer)
        {
            _hybridWebView = webView;
            _renderer = renderer;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var urlLoc = request?.Url?.ToString();

            if (urlLoc != null)
                _hybridWebView.OnLinkClicked(urlLoc);

            // Returning true cancels the load in the WebView even when the URL is null, so
            // navigation happens only through OnLinkClicked.
            return true;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Raises the Forms Navigated event by hand. The event kind is always NewPage and the
            // result always Success, whatever happened while loading.
            _renderer?.Element?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
        }
    }
}
