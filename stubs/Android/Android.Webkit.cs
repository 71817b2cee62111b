// Stand-in for Mono.Android's Android.Webkit (the Android host, not available here): a web view that
// fetches its page's HTML (GET, or POST with the form data given) and runs no script. Loading a URL
// tells its client the page started and finished; the device shows the page and follows a link with
// ClickLink (a link relative to the page is resolved against it), which the client may take over.
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Webkit
{
    public class WebView : FrameLayout
    {
        private WebViewClient client;
        private bool stopped;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The page last loaded or posted to.</summary>
        public string Url { get; private set; }

        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>The device follows a link on the page: unless the client takes it over, the page loads.</summary>
        public void ClickLink(string url)
        {
            if (System.Uri.TryCreate(Url, System.UriKind.Absolute, out var page) && System.Uri.TryCreate(page, url, out var link))
                url = link.ToString();
            if (!(client?.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)) ?? false))
                LoadUrl(url);
        }

        /// <summary>The HTML of the page last loaded, or null (not loaded, not a web address, no answer).</summary>
        public string Html { get; private set; }

        public void LoadUrl(string url) => Load(url, null);

        public void PostUrl(string url, byte[] postData) => Load(url, postData);

        private void Load(string url, byte[] postData)
        {
            Url = url;
            Html = null;
            stopped = false;
            Looper.MainLooper.Post(() =>
            {
                client?.OnPageStarted(this, url, null);
                if (stopped)
                    return;
                Html = Fetch(url, postData);
                client?.OnPageFinished(this, url);
            });
        }

        private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();

        private static string Fetch(string url, byte[] postData)
        {
            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return null;
            try
            {
                var request = new System.Net.Http.HttpRequestMessage(postData == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post, uri);
                if (postData != null)
                {
                    request.Content = new System.Net.Http.ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                return http.SendAsync(request).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return null;
            }
        }

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void StopLoading() => stopped = true;

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        private bool supportMultipleWindows;

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public void SetSupportMultipleWindows(bool support) => supportMultipleWindows = support;

        public bool SupportMultipleWindows() => supportMultipleWindows;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg) => false;
    }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }
    }

    internal sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(string url)
        {
            Url = Android.Net.Uri.Parse(url);
        }

        public Android.Net.Uri Url { get; }
    }

    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>No cookies are kept: there are no pages.</summary>
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void Flush()
        {
        }

        public void RemoveAllCookies(IValueCallback callback)
        {
        }

        public void SetAcceptCookie(bool accept)
        {
        }

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
        }
    }
}
