/*
 * Shows a web address inside a popup with a header bar and a loading indicator on GridMain. The
 * constructor stores the title, address and loader flag; the page loads the address in
 * OnAppearing, or removes itself at once when the device is offline. Closing through the header's
 * left button or the hardware back button first asks for confirmation, and confirming closes every
 * open popup.
 */
using Rg.Plugins.Popup.Pages;
using System;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPopupPage : PopupPage
    {
        #region Properties
        private string URL;
        private string HeaderText;

        /// <summary>
        /// When false, the loader covers only the first navigation, because each web view handler
        /// unsubscribes itself after its first call.
        /// </summary>
        private bool IsShowLoading;
        #endregion

        #region Constructor
        public WebViewPopupPage(string headerText, string url, bool isShowLoading = true)
        {
            HeaderText = headerText;
            URL = url;
            IsShowLoading = isShowLoading;
            InitializeComponent();
            // GridMain exists only after InitializeComponent, so the loader is set up after it.
            GridMain.InitLoader();

            HeaderBar.Title = HeaderText;
        }
        #endregion

        #region Override Method

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // When offline, the page removes itself and the source is never set, so nothing loads.
            if(CommonService.IsOnline == false)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                });
                return;
            }

            webView.Source = URL;
        }

        #endregion

        #region HeaderBar_OnLeftBtnTapped
        public void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("cancel_payment"), ResourceLoader.Instance.GetString("cancel_payment_confirmation_msg"), true, true, TTAlertType.Question);
            dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default, () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Pops every popup on the stack, not just this page, without animation.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                });
            }));
            dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () =>
            {
                dialog.Dismiss();
            }));
            dialog.Show(false);
        }
        #endregion

        protected override bool OnBackButtonPressed()
        {
            HeaderBar_OnLeftBtnTapped(null, EventArgs.Empty);
            // Returning true stops the default back handling, so the page stays open until the
            // dialog is answered.
            return true;
        }

        private void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // With IsShowLoading true, every navigation turns the loader on and the matching
            // Navigated turns it off.
            GridMain.IsLoading = true;
            if (IsShowLoading == false)
            {
                webView.Navigating -= webView_Navigating;
            }
            
        }

        private void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            GridMain.IsLoading = false;
            if(IsShowLoading == false)
            {
                webView.Navigated -= webView_Navigated;
            }
        }
    }
}
