/*
 * Lets the user change their email address. The entry is prefilled with the stored address, and
 * each edit is checked against an email regex that also enables or disables the submit button. A
 * valid submit sends a PUT to the profile endpoint. On success the new address is saved to
 * SettingInfo, the caller's callback runs and the page pops; otherwise an error dialog appears.
 * Appearing in offline mode sends the user back to the root page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class UpdateUserEmailPage : ContentPage
    {
        /// <summary>
        /// Stays false until the first edit, because the handler is attached only after the
        /// prefill.
        /// </summary>
        private bool isEmailValid = false;
        /// <summary>
        /// Optional callback that runs after a successful save, just before the pop.
        /// </summary>
        private Action PopAction = null;

        public UpdateUserEmailPage(Action popAction = null)
        {
            PopAction = popAction;
            InitializeComponent();
            GridMain.InitLoader();

            SetupControl();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.IsOfflineMode)
            {
                Navigation.PopToRootAsync();
            }
        }

        #region event
        private void SetupControl()
        {
            EntryEmail.Text = EvmeZa.General.SettingInfo.Email;

            // Attached after the prefill, so the stored email does not run validation.
            EntryEmail.EntryText.TextChanged += EntryEmail_TextChanged;
            lblHeader.Text = ResourceLoader.Instance.GetString("change_email");
            BtnSubmit.Text = ResourceLoader.Instance.GetString("save");
        }

        void UpdateButtonState()
        {
            if (isEmailValid)
            {
                if (BtnSubmit.IsSetDisabled)
                    BtnSubmit.IsSetDisabled = false;
            }
            else
            {
                if (!BtnSubmit.IsSetDisabled)
                    BtnSubmit.IsSetDisabled = true;
            }
        }

        async void UpdateUserEmail()
        {
            GridMain.IsLoading = true;

            // The email is nested under accountInfo before serialization.
            var data = new Dictionary<string, string>
            {
                { "email", EntryEmail.Text }
            };

            var param = new Dictionary<string, object>
            {
                { "accountInfo", data }
            };

            var contentStr = CommonService.SerializeDict(param);
            var url = TTHttpURL.urlUpdateProfile;

            var response = await EvmeZa.General.TTHttp.Instance.PUT(url, true, contentStr);
            // Cleared before the result is checked, so the loader hides on both success and
            // failure.
            GridMain.IsLoading = false;
            // Transport success alone is not enough; the server's Code must also be 0.
            if (response.IsSuccess && response.Code == 0)
            {
                // The local copy changes only after the server accepts the address, and is then
                // persisted.
                EvmeZa.General.SettingInfo.Email = EntryEmail.Text;
                EvmeZa.General.SettingInfo.StoreCurrentSetting();

                Device.BeginInvokeOnMainThread(() =>
                {
                    PopAction?.Invoke();
                    Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }

        void BtnSubmit_Clicked(object sender, System.EventArgs e)
        {
            // Ignores taps while the address is invalid, whatever the button looks like.
            if (isEmailValid)
                UpdateUserEmail();
        }

        void EntryEmail_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            isEmailValid = Constants.EmailRegex.IsMatch(EntryEmail.Text);

            if (isEmailValid)
            {
                EntryEmail.HideAlertText();
            }
            else
            {
                // Empty text gets the required-field message; other non-matching text gets the
                // invalid-email message.
                if (String.IsNullOrEmpty(EntryEmail.Text))
                {
                    EntryEmail.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
                }
                else
                {
                    EntryEmail.ShowAlertText(ResourceLoader.Instance.GetString("msg_invalid_email"));
                }
            }

            UpdateButtonState();
        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        #endregion
    }
}
