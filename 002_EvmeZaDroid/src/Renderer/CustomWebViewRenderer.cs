/*
 * Android renderer for CustomWebView and ReIDWebView that posts the element's data as a UTF-8 body
 * to its url and supports pages that open pop-up windows. When no earlier element exists, it
 * clears all cookies, then enables both cookies and third-party cookies. CustomWebChromeClient
 * answers each window request by laying a new full-size WebView over the main one.
 * PopupWebViewClient removes that pop-up when it reaches an App/Approve, App/Unapprove or
 * App/Return address.
 */
using System.Text;
using Android.Runtime;
using Android.Webkit;
using EvmeZa;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
[assembly: ExportRenderer(typeof(ReIDWebView), typeof(CustomWebViewRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Clearing only when there was no earlier element means a newly attached view starts
            // with an empty cookie store.
            if (e.OldElement == null)
            {
                CookieManager.Instance.RemoveAllCookies(null);
                CookieManager.Instance.Flush();
            }

            if (Control != null)
            {
                CookieManager.Instance.SetAcceptCookie(true);
                CookieManager.Instance.SetAcceptThirdPartyCookies(Control, true);

                CustomWebView cw = this.Element as CustomWebView;
                // The body is the raw UTF-8 bytes of data, sent as a POST; "a=1&b=2" becomes seven
                // bytes.
                byte[] post_data = Encoding.UTF8.GetBytes(cw.data);
                Control.PostUrl(cw.url, post_data);
                Control.SetWebChromeClient(new CustomWebChromeClient());
            }
        }
    }

    internal class CustomWebChromeClient : WebChromeClient
    {
        public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
        {
            var tempWebView = new WebView(view.Context);
            tempWebView.Settings.JavaScriptEnabled = true;
            tempWebView.Settings.SetSupportMultipleWindows(true);
            tempWebView.SetWebViewClient(new PopupWebViewClient(tempWebView, view));
            view.AddView(tempWebView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

            // Putting the new WebView into the transport and sending the message lets the WebView
            // load the pop-up's page into it. Returning true reports that a window was created.
            WebView.WebViewTransport transport = (WebView.WebViewTransport)resultMsg.Obj;

            transport.WebView = tempWebView;
            resultMsg.SendToTarget();

            return true;
        }
    }

    internal class PopupWebViewClient : WebViewClient
    {
        private readonly WebView popupWebView;
        private readonly WebView mainWebView;

        public PopupWebViewClient(WebView popupWebView, WebView mainWebView)
        {
            this.popupWebView = popupWebView;
            this.mainWebView = mainWebView;
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var url = request?.Url?.ToString();
            // Absolute URLs are never loaded inside the pop-up: matching ones close it and the
            // rest are dropped. Any other string returns false, and the pop-up loads it itself.
            if (System.Uri.IsWellFormedUriString(url, System.UriKind.Absolute))
            {
                var matchApprove = System.Text.RegularExpressions.Regex.Match(url, "App/Approve");
                var matchReject = System.Text.RegularExpressions.Regex.Match(url, "App/Unapprove");
                var matchReturn = System.Text.RegularExpressions.Regex.Match(url, "App/Return");
                // Removing the pop-up from its parent, the main WebView it was added to, closes
                // it. Both branches do the same thing.
                if (matchApprove.Success)
                {
                    ((ViewGroup)popupWebView.Parent).RemoveView(popupWebView);
                }
                else if (matchReject.Success || matchReturn.Success)
                {
                    ((ViewGroup)popupWebView.Parent).RemoveView(popupWebView);
                }
                return true;
            }
            return false;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            // Repeats the checks on the address a finished page ends on, so a matching page closes
            // the pop-up even when it was reached without passing through
            // ShouldOverrideUrlLoading.
            if (System.Uri.IsWellFormedUriString(url, System.UriKind.Absolute))
            {
                var matchApprove = System.Text.RegularExpressions.Regex.Match(url, "App/Approve");
                var matchReject = System.Text.RegularExpressions.Regex.Match(url, "App/Unapprove");
                var matchReturn = System.Text.RegularExpressions.Regex.Match(url, "App/Return");

                if (matchApprove.Success)
                {
                    ((ViewGroup)popupWebView.Parent).RemoveView(popupWebView);
                    return;
                }
                else if (matchReject.Success || matchReturn.Success)
                {
                    ((ViewGroup)popupWebView.Parent).RemoveView(popupWebView);
                    return;
                }
            }

        }
    }
}
