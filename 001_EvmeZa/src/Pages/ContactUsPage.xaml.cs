/*
 * Contact-us form page that is shown modally. The constructor reads the device model, OS version
 * and app version into fields. It then subscribes to one platform-specific message: app sleep on
 * Android, or the email app opening on iOS. That handler removes its own subscription and pops the
 * modal without animation. Typing in the description updates a character counter and enables the
 * header's right button only while there is text, and both close paths remove the subscriptions
 * first.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        /// <summary>
        /// Subscriber key shared by both subscriptions and by UnsubscribeCloseMessages; an
        /// unsubscribe only matches a subscription made with this same key.
        /// </summary>
        const string pClass = "CONTACT_US";

        private Dictionary<string, FileData> dictionary_fileData = new Dictionary<string, FileData>();
        private string phoneModel;
        private string phoneOS;
        private string appVersion;
        private string appVersionCode;

        public ContactUsPage()
        {
            InitializeComponent();

            GridMain.InitLoader();

            phoneModel = CommonService.systemInfo.GetModel();
            phoneOS = CommonService.systemInfo.GetOSVersion();
            appVersion = CommonService.systemInfo.Version;
            appVersionCode = CommonService.systemInfo.VersionCode;
            // The right (send) button stays disabled until the description has text.
            HeaderBar.IsRightBtnEnabled = false;

            if (CommonService.IsAndroid)
            {
                MessagingCenter.Subscribe<App>(pClass, Constants.APP_SLEEP_MSG, (page) => {
                    // Unsubscribes before popping, so a second message cannot trigger another pop.
                    MessagingCenter.Unsubscribe<App>(pClass, Constants.APP_SLEEP_MSG);
                    Device.BeginInvokeOnMainThread(async () => {
                        await Navigation.PopModalAsync(false);
                    });
                });
            }
            else if (CommonService.IsIOS)
            {
                MessagingCenter.Subscribe<string>(pClass, Constants.APP_EMAILAPPOPEND_IOS, (str) => {

                        MessagingCenter.Unsubscribe<string>(pClass, Constants.APP_EMAILAPPOPEND_IOS);
                        Device.BeginInvokeOnMainThread(async () => {
                            await Navigation.PopModalAsync(false);
                        });
                });
            }


        }

        private void EntDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isEmpty = string.IsNullOrEmpty(EntDescription.Text);
            // Example: the text "hello" shows "5/250"; the limit itself is not enforced here.
            string count = isEmpty ? "0" : string.Format("{0}", EntDescription.Text.Length);
            lblWordCount.Text = count + "/250";

            HeaderBar.IsRightBtnEnabled = !isEmpty;
        }

        void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Guard so PopModalAsync is never called on an empty modal stack.
            if (this.Navigation.ModalStack.Count > 0)
            {
                UnsubscribeCloseMessages();
                this.Navigation.PopModalAsync(false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button bypasses the header handler, so the subscriptions are
            // removed here as well.
            UnsubscribeCloseMessages();
            return base.OnBackButtonPressed();
        }

        private void UnsubscribeCloseMessages()
        {
            MessagingCenter.Unsubscribe<App>(pClass, Constants.APP_SLEEP_MSG);
            MessagingCenter.Unsubscribe<string>(pClass, Constants.APP_EMAILAPPOPEND_IOS);
        }

        void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // When offline, shows a timeout alert and returns before doing anything else.
            if (!CommonService.IsOnline)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), TTAlertType.Alert);
                return;
            }

        }
    }
}
