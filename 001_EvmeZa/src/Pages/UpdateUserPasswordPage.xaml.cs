/*
 * A page where a signed-in user changes their password. Each field is checked as the user types:
 * the current password only needs at least two characters, the new one must match
 * Constants.PasswordRegex, and the retyped one must equal the new one. Together these three flags
 * enable the submit button. On submit, the current password is compared with the stored MD5 hash,
 * and then the MD5 of the new password is sent in a PUT request. On success the stored hash is
 * replaced and saved, the optional callback runs and the page pops.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateUserPasswordPage : ContentPage
    {
        /// <summary>
        /// These flags are set by the TextChanged handlers and read by UpdateButtonState and
        /// BtnSubmit_Clicked; isCurrentPassValid reflects only length, not whether the password is
        /// correct.
        /// </summary>
        private bool isCurrentPassValid, isNewPassValid, isRetypePassValid;

        /// <summary>
        /// An optional callback, run after a successful update and before the page pops; it may be
        /// null.
        /// </summary>
        private Action PopAction;

        public UpdateUserPasswordPage(Action popAction = null)
        {
            PopAction = popAction;
            InitializeComponent();
            GridMain.InitLoader();

            SetupText();
            SetupControl();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // In offline mode the page returns to the navigation root instead of showing the form.
            if (App.IsOfflineMode)
                Navigation.PopToRootAsync();
        }

        private void SetupText()
        {
            this.lblHeader.Text = ResourceLoader.Instance.GetString("change_password");
            this.EntryCurrentPass.LabelText = ResourceLoader.Instance.GetString("current_password");
            this.EntryNewPass.LabelText = ResourceLoader.Instance.GetString("new_password");
            this.EntryRetypePass.LabelText = ResourceLoader.Instance.GetString("retype_password");
            this.BtnSubmit.Text = ResourceLoader.Instance.GetString("save");
        }

        private void SetupControl()
        {
            // Focus moves on only when this field has text and the next field is not already
            // valid, so a field the user has finished is not refocused.
            EntryCurrentPass.EntryText.Completed += (s, e) =>
            {
                if (!string.IsNullOrEmpty(EntryCurrentPass.Text) && !isNewPassValid)
                    EntryNewPass.Focus();
            };

            EntryNewPass.EntryText.Completed += (s, e) =>
            {
                if (!string.IsNullOrEmpty(EntryNewPass.Text) && !isRetypePassValid)
                    EntryRetypePass.Focus();
            };
            EntryCurrentPass.EntryText.TextChanged += EntryCurrentPass_TextChanged;
            EntryNewPass.EntryText.TextChanged += EntryNewPass_TextChanged;
            EntryRetypePass.EntryText.TextChanged += EntryRetypePass_TextChanged;
        }

        private bool VerifyCurrentPass()
        {
            // The typed text is hashed the same way as the stored value, so the two hashes are
            // compared rather than plain text.
            bool isCorrectPassword = SettingInfo.Password.Equals(CommonService.MD5Hash(EntryCurrentPass.Text));
            if (isCorrectPassword) EntryCurrentPass.HideAlertText();
            else EntryCurrentPass.ShowAlertText(ResourceLoader.Instance.GetString("incorrect_password"));

            return isCorrectPassword;
        }

        private void ValidateNewPass()
        {
            isNewPassValid = Constants.PasswordRegex.IsMatch(EntryNewPass.Text);
            if (isNewPassValid)
            {
                EntryNewPass.HideAlertText();
            }
            else
            {
                EntryNewPass.ShowAlertText(ResourceLoader.Instance.GetString("msg_password_invalidformat"));
            }
        }

        private void ValidateRetypePass()
        {
            // A null retype leaves isRetypePassValid at its previous value.
            if (EntryRetypePass.Text == null) return;
            isRetypePassValid = EntryRetypePass.Text.Equals(EntryNewPass.Text);
            // The alert clears only when the retype matches and the new password has a valid
            // format; otherwise an alert is shown only if the field has text, so an untouched
            // field shows nothing.
            if (isRetypePassValid && isNewPassValid)
            {
                EntryRetypePass.HideAlertText();
            }
            else
            {
                if (!string.IsNullOrEmpty(EntryRetypePass.Text))
                    EntryRetypePass.ShowAlertText(ResourceLoader.Instance.GetString("password_mismatch"));
            }
        }

        private void UpdateButtonState()
        {
            bool isValid = isCurrentPassValid && isNewPassValid && isRetypePassValid;
            if (isValid)
            {
                // The property is written only when the state actually changes.
                if (BtnSubmit.IsSetDisabled) BtnSubmit.IsSetDisabled = false;
            }
            else
            {
                if (!BtnSubmit.IsSetDisabled) BtnSubmit.IsSetDisabled = true;
            }
        }

        private async void UpdateUserPassword()
        {
            this.GridMain.IsLoading = true;
            // Submit only reaches this point after the retype has matched the new password, so
            // hashing either field gives the same value.
            string md5NewPass = CommonService.MD5Hash(EntryRetypePass.Text);
            Dictionary<string, string> innerDict = new Dictionary<string, string>()
            {
                { "password", md5NewPass }
            };

            // The request body has the shape {"accountInfo": {"password": hash}}.
            Dictionary<string, object> obj = new Dictionary<string, object>()
            {
                { "accountInfo", innerDict }
            };

            String json = CommonService.SerializeDict(obj);

            string url = TTHttpURL.urlUpdateProfile;
            // Because of ConfigureAwait(false), the code after this may run off the UI thread, so
            // UI work below goes through BeginInvokeOnMainThread.
            HttpResponseObj result = await TTHttp.Instance.PUT(url, true, json).ConfigureAwait(false);
            Device.BeginInvokeOnMainThread(() => this.GridMain.IsLoading = false);
            // Success requires both a successful transport and a server code of 0.
            if (result.IsSuccess && result.Code == 0)
            {
                SettingInfo.Password = md5NewPass;
                SettingInfo.StoreCurrentSetting();
                // The callback runs on the continuation's thread, not through the main-thread
                // dispatcher.
                PopAction?.Invoke();
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
             {
                 TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"),
                     ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
             });
            }
        }





        //===========Event Handler========
        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            // The current password is checked against the stored hash again here, because its flag
            // only tests length.
            bool isCorrectPassword = VerifyCurrentPass();
            if (isCorrectPassword && isNewPassValid && isRetypePassValid)
            {
                UpdateUserPassword();
            }
        }

        private void EntryCurrentPass_TextChanged(object sender, TextChangedEventArgs e)
        {
            EntryCurrentPass.HideAlertText();
            // For example, "a" gives false and "ab" gives true.
            isCurrentPassValid = !string.IsNullOrEmpty(EntryCurrentPass.Text) &&
                EntryCurrentPass.Text.Length > 1;

            UpdateButtonState();
        }

        private void EntryNewPass_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateNewPass();
            // The retype is rechecked whenever the new password changes, so a retype that matched
            // the old text is flagged once it no longer matches.
            ValidateRetypePass();
            UpdateButtonState();
        }

        private void EntryRetypePass_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateRetypePass();
            UpdateButtonState();
        }
    }
}
