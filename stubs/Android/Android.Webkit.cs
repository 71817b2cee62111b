// Stand-in for Mono.Android's Android.Webkit (the Android host, not available here): a web view that
// loads http(s) pages (GET, or POST of the data given) and keeps what the device shows of them: the
// page's text and its links. Loading tells its client the page started and finished (at the address
// it ended on after redirects); other schemes load nothing. The device follows a link with
// ClickLink, which the client may take over.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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
            if (!(client?.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)) ?? false))
                LoadUrl(url);
        }

        /// <summary>The text of the page shown (tags dropped), or null when no page was fetched.</summary>
        public string PageText { get; private set; }

        /// <summary>The page's links: their text and the address they lead to.</summary>
        public IReadOnlyList<KeyValuePair<string, string>> Links { get; private set; } = new KeyValuePair<string, string>[0];

        public void LoadUrl(string url) => Load(url, null);

        public void PostUrl(string url, byte[] postData) => Load(url, postData ?? new byte[0]);

        private void Load(string url, byte[] postData)
        {
            Url = url;
            stopped = false;
            Looper.MainLooper.Post(() =>
            {
                client?.OnPageStarted(this, url, null);
                if (stopped)
                    return;
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    client?.OnPageFinished(this, url);
                    return;
                }
                Task.Run(() => Fetch(url, postData)).ContinueWith(t => Looper.MainLooper.Post(() =>
                {
                    var (landed, html) = t.Result;
                    Url = landed;
                    PageText = Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ").Trim();
                    Links = Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline).Cast<Match>()
                        .Select(m => new KeyValuePair<string, string>(Regex.Replace(m.Groups[2].Value, "<[^>]*>", "").Trim(), new Uri(new Uri(landed), System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToString()))
                        .ToList();
                    if (landed != url)
                        client?.OnPageStarted(this, landed, null);
                    if (!stopped)
                        client?.OnPageFinished(this, landed);
                }));
            });
        }

        private static readonly HttpClient http = new HttpClient();

        /// <summary>The address the request ended on and the page's HTML (an error page when it fails).</summary>
        private static (string Url, string Html) Fetch(string url, byte[] postData)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                    request.Content = new ByteArrayContent(postData) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } };
                using (var response = http.SendAsync(request).Result)
                    return (response.RequestMessage.RequestUri.ToString(), response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception e)
            {
                return (url, "Webpage not available: " + (e.InnerException ?? e).Message);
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
