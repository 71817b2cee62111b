/*
 * Shows a web address in a popup over the app, reusing one shared instance and switching between
 * the web view and an offline panel. ShowChatbotPage pushes the shared popup only when none of
 * this type is already on the popup stack. OnAppearing picks the visible panel from the offline
 * flag and loads the stored address the first time. The retry button re-checks connectivity and
 * reloads, and the header's left button closes the top popup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.Pages.Common;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatbotWebView : PopupPage
    {
        private String URL = "";

        /// <summary>
        /// Created once, with the address from the first call; later calls reuse it, so the address
        /// they pass is ignored.
        /// </summary>
        public static ChatbotWebView chatbot;

        private bool _isLoading = true;

        public bool isLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged (nameof (isLoading));
            }
        }

        public static async void ShowChatbotPage (string url, bool IsAnimate = true)
        {
            // Stops a second copy being pushed while one is already shown.
            if (!PopupNavigation.Instance.PopupStack.Any (x => x is ChatbotWebView)) {
                if (chatbot == null) {
                    chatbot = new ChatbotWebView (url);
                }
                await PopupNavigation.Instance.PushAsync (chatbot, IsAnimate);
            }
        }

        public ChatbotWebView (string url)
        {
            URL = url;

            InitializeComponent ();
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();

            if (App.IsOfflineMode) {
                GridOfflineView.IsVisible = true;
                webView.IsVisible = false;
            } else {
                GridOfflineView.IsVisible = false;
                webView.IsVisible = true;
            }

            // Cleared here; the Navigating and Navigated handlers then set and clear it around
            // each page load.
            isLoading = false;

            // Set only while empty, so showing the popup again keeps the current page instead of
            // reloading the first one.
            if (webView.Source == null) {
                webView.Source = URL;
            }
        }

        async void webView_Navigating (object sender, WebNavigatingEventArgs e)
        {
            isLoading = true;
        }

        void webView_Navigated (object sender, WebNavigatedEventArgs e)
        {
            isLoading = false;
        }

        void WifiBtn_Clicked (object sender, EventArgs e)
        {
            var isConnect = CommonService.CheckConnectivity ();
            if (isConnect) {
                GridOfflineView.IsVisible = false;
                webView.IsVisible = true;
                webView.Source = URL;
                // Changes the status item color only when the main tabbed page's current tab is
                // this page's parent.
                if (App.Instance.mainTabbedPage.CurrentPage == Parent) {
                    CommonService.ChangeStatusItemColor (false);
                }
            }
        }

        async void HeaderBar_OnLeftBtnTapped (object sender, EventArgs e)
        {
            //fix for xamarin bug not closing keyboard
            if (Device.RuntimePlatform == "Android") {
                Device.BeginInvokeOnMainThread (() => {
                    DependencyService.Get<IKeyboardHelper> (DependencyFetchTarget.GlobalInstance)?.HideKeyboard ();
                });
                // Waits so the keyboard hide queued on the main thread can run before the popup is
                // removed.
                await Task.Delay (250);
                if (PopupNavigation.Instance.PopupStack.Count > 0) {
                    await PopupNavigation.Instance.PopAsync (true);
                }
            } else {
                if (PopupNavigation.Instance.PopupStack.Count > 0) {
                    await PopupNavigation.Instance.PopAsync (true);
                }
            }
        }
    }
}
