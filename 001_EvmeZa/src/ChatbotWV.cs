/*
 * The chatbot's web view. The platform keeps the chat page in place and passes every link the
 * user follows to OnLinkClicked, which opens it outside the app.
 */
using System;
using Xamarin.Forms;

namespace EvmeZa
{
    public class ChatbotWV : WebView
    {
        public void OnLinkClicked(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                Device.BeginInvokeOnMainThread(() => Device.OpenUri(uri));
        }
    }
}
