/*
 * A web view that opens by posting data to url (the payment gateway takes the encrypted
 * request as the form body), which the platform renderer does when the view is first shown.
 * ReIDWebView is the same view under its own name.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomWebView : WebView
    {
        public string url { get; set; }
        public string data { get; set; }
    }

    public class ReIDWebView : CustomWebView
    {
    }
}
