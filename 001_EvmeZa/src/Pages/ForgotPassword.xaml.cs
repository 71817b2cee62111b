/*
 * Runs a phone-based password reset: the user enters a number, requests a one-time code, types the
 * code, sets a new password and then sees a success panel. Four view methods switch which grid or
 * stack is visible, and button handlers move the page between these steps. Fields carry state
 * across steps: the server's code reply and the time it arrived feed VerifyPin and
 * UpdateNewPassword, and two validity flags decide whether the submit button is enabled. Phone
 * validation relies on the country data that SetupControl loads before it wires the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.SystemService;
using EvmeZa.Object;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static EvmeZa.CommonService;

namespace EvmeZa.Pages
{
    public partial class ForgotPassword : ContentPage
    {
        /// <summary>
        /// Set by the password and retype checks; ValidateFields enables the submit button only
        /// when both are true.
        /// </summary>
        bool isPasswordValid = false;
        bool isRetypeValid = false;
        /// <summary>
        /// Becomes true once a code has been issued and false again on success; while it is true,
        /// the back button asks for confirmation before leaving.
        /// </summary>
        bool shudConfirmCancel = false;
        BtnOTPModel btnOTPModel;
        CountryListObj countryData;
        /// <summary>
        /// Time the last code reply arrived; VerifyPin adds the reply's expiredDuration in minutes
        /// to it to get the expiry time.
        /// </summary>
        DateTime dtCodeLastUpdate;
        /// <summary>
        /// Reply from the phone verification request; its SecurePin is compared with the typed pin,
        /// and its tokenId is sent with the reset request.
        /// </summary>
        VerificationReturnObj OTPReturnObject;

        bool _isLoading;
        /// <summary>
        /// Raises a property change on every set, so anything bound to it sees the busy state.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        #region var
        /// <summary>
        /// The lookaheads require at least six characters, a digit, a lowercase letter and an
        /// uppercase letter. "Abc123" matches; "abc123" fails for lack of an uppercase letter.
        /// </summary>
        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"^.*(?=.{6,})(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).*$");
        #endregion var
        #region constructor
        public ForgotPassword()
        {
            InitializeComponent();
            // Shows the phone-number step before the controls are wired.
            SetDefaultView();
            SetupControl();
        }
        #endregion constructor

        private void SetDefaultView()
        {
            GridContent.IsVisible = true;
            GridSuccess.IsVisible = false;
            StackForgotPassword.IsVisible = true;
            StackVerificationCode.IsVisible = false;
            StackTypePassword.IsVisible = false;
        }

        private void SetCodeView()
        {
            GridContent.IsVisible = true;
            GridSuccess.IsVisible = false;
            StackForgotPassword.IsVisible = false;
            StackVerificationCode.IsVisible = true;
            StackTypePassword.IsVisible = false;

            // Shows the chosen dial-code key and the typed number together, so the user sees where
            // the code was sent.
            lblContactNo.Text = PickerPhoneHeader.SelectedItem.itemKey + " " + EntryPhoneNum.Text;
        }

        private void SetNewPassView()
        {
            GridContent.IsVisible = true;
            GridSuccess.IsVisible = false;
            StackForgotPassword.IsVisible = false;
            StackVerificationCode.IsVisible = false;
            StackTypePassword.IsVisible = true;
        }

        private void SetSuccessView()
        {
            // After success there is nothing left to cancel, so the back button is hidden and no
            // confirmation is asked.
            shudConfirmCancel = false;
            BtnBack.IsVisible = false;
            GridContent.IsVisible = false;
            GridSuccess.IsVisible = true;
        }

        /// <summary>
        /// Async void because the constructor cannot await it. Handlers are attached only after the
        /// country list has loaded, so typing before then is not validated.
        /// </summary>
        private async void SetupControl()
        {
            await InitCountryPicker();
            SetupOTPBtn();

            EntryPhoneNum.TextChanged += EntryPhoneNum_TextChanged;
            EntryPhoneNum.Focused += Entry_Focused;
            EntryPhoneNum.Unfocused += Entry_Unfocused;
            PinEntry.PinCompleted += PinEntry_PinCompleted;

            PickerPhoneHeader.lblContent.HorizontalTextAlignment = TextAlignment.End;

            EntryPassword.EntryText.Focused += Entry_Focused;
            EntryPassword.EntryText.Unfocused += Entry_Unfocused;
            EntryRetypePass.EntryText.Focused += Entry_Focused;
            EntryRetypePass.EntryText.Unfocused += Entry_Unfocused;

            EntryPassword.EntryText.TextChanged += Password_TextChanged;
            EntryPassword.EntryText.Completed += EntryText_Completed;
            EntryRetypePass.EntryText.TextChanged += Retype_TextChanged;
        }

        void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            GridFirst.Margin = new Thickness(0, 0, 0, 0);
            GridContainer.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        void Entry_Focused(object sender, FocusEventArgs e)
        {
            GridFirst.Margin = new Thickness(0, 40, 0, 0);
            GridContainer.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        private void SetupOTPBtn()
        {
            // The same resource string is passed for both labels of the resend button model.
            btnOTPModel = new BtnOTPModel(EvmeZa.SystemService.ResourceLoader.Instance.GetString("resend_code"),
                                        EvmeZa.SystemService.ResourceLoader.Instance.GetString("resend_code"));

            this.btnOTPModel.IsEnable = true;
            // The button's disabled look and its text follow the model through bindings, so the
            // model's timer can change them.
            this.BtnResendOTP.SetBinding(ButtonBorder.IsSetDisabledProperty, nameof(btnOTPModel.Transparent));
            this.BtnResendOTP.SetBinding(Button.TextProperty, "LabelText");
            this.BtnResendOTP.BindingContext = btnOTPModel;
        }

        void EntryText_Completed(object sender, EventArgs e)
        {
            if (isPasswordValid)
            {
                // On Completed with a valid password, focus moves to the retype field.
                EntryRetypePass.Stack_Tapped(null, EventArgs.Empty);
            }
        }

        void Retype_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateRetype();
        }

        void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty input shows the required-field message, input failing the regex shows the
            // format message, and valid input clears the alert. The retype check is run again in
            // that case because a match depends on both fields.
            if (String.IsNullOrEmpty(EntryPassword.Text))
            {
                isPasswordValid = false;
                EntryPassword.ShowAlertText(EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else if (!rgx.IsMatch(EntryPassword.Text))
            {
                isPasswordValid = false;
                EntryPassword.ShowAlertText(EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_password_invalidformat"));
            }
            else
            {
                isPasswordValid = true;
                ValidateRetype();
                EntryPassword.HideAlertText();
            }

            ValidateFields();
        }

        private void PinEntry_PinCompleted(object sender, EventArgs e)
        {
            VerifyPin();
        }

        void EntryPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Length bounds are inclusive and come from the loaded country data. With min 9 and
            // max 10, an 8-digit entry keeps the request button disabled.
            var isValid = !String.IsNullOrEmpty(EntryPhoneNum.Text) && EntryPhoneNum.Text.Length >= countryData.min && EntryPhoneNum.Text.Length <= countryData.max;
            if (isValid && PickerPhoneHeader.SelectedItem != null)
            {
                lblAlertForgotPassword.IsVisible = false;
                BtnRequestOTP.IsSetDisabled = false;
            }
            else
            {
                lblAlertForgotPassword.Text = EvmeZa.SystemService.ResourceLoader.Instance.GetString("invalid_contact_no");
                lblAlertForgotPassword.IsVisible = true;
                BtnRequestOTP.IsSetDisabled = true;

            }
        }

        private void ValidateRetype()
        {
            // An empty retype only clears the flag and shows no alert.
            if (String.IsNullOrEmpty(EntryRetypePass.Text))
            {
                isRetypeValid = false;
            }
            else if (EntryRetypePass.Text.Equals(EntryPassword.Text))
            {
                isRetypeValid = true;
                EntryRetypePass.HideAlertText();
            }
            else
            {
                isRetypeValid = false;
                // The mismatch alert appears only when the password itself is valid.
                if (isPasswordValid)
                {
                    EntryRetypePass.ShowAlertText(EvmeZa.SystemService.ResourceLoader.Instance.GetString("password_mismatch"));
                }
            }

            ValidateFields();
        }

        private void ValidateFields()
        {
            var isValid = isPasswordValid && isRetypeValid;
            if (isValid)
            {
                BtnSubmit.IsSetDisabled = false;
            }
            else
            {
                BtnSubmit.IsSetDisabled = true;
            }
        }

        private void VerifyPin()
        {
            // Example: a reply received at 10:00 with expiredDuration 5 expires at 10:05, so a pin
            // entered at 10:06 is rejected and the pin field is reset.
            var dtExpiredDate = dtCodeLastUpdate.AddMinutes(OTPReturnObject.expiredDuration);

            if (DateTime.Now > dtExpiredDate)
            {
                TTAlertBox_Dialog.ShowMsgDialog(EvmeZa.SystemService.ResourceLoader.Instance.GetString("verification_failed"), EvmeZa.SystemService.ResourceLoader.Instance.GetString("err_otp_expired"), TTAlertType.Alert);
                PinEntry.ResetPin();
            }
            else
            {
                // The typed pin is checked on the device against the pin returned by the server;
                // on a match the field is disabled and the new-password step is shown.
                if (PinEntry.Pin.Equals(OTPReturnObject.SecurePin))
                {
                    PinEntry.DisableField(true);
                    SetNewPassView();
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(EvmeZa.SystemService.ResourceLoader.Instance.GetString("verification_failed"), EvmeZa.SystemService.ResourceLoader.Instance.GetString("err_invalid_pin"), TTAlertType.Alert);
                    PinEntry.ResetPin();
                }
            }
        }

        async Task InitCountryPicker()
        {
            // The busy state is shown only when CommonService has no cached country data.
            if (CommonService.countryData == null)
            {
                this.IsLoading = true;
                countryData = await CommonService.GetCountryObj();
                this.IsLoading = false;
            }
            else
            {
                countryData = await CommonService.GetCountryObj();
            }

            // Runs on the main thread because it sets the picker's items and its default
            // selection.
            Device.BeginInvokeOnMainThread(() =>
            {
                PickerPhoneHeader.ItemSource = countryData.CountryPhoneList;
                PickerPhoneHeader.SelectedItem = countryData.DefaultCountryPhone;
            });
        }

        async Task<bool> GetOTPCode()
        {
            this.IsLoading = true;
            // Drops the first character of the dial-code key before appending the number; a key
            // such as "+60" with "123456789" gives "60123456789".
            string phoneNum = PickerPhoneHeader.SelectedItem.itemKey.Substring(1) + EntryPhoneNum.Text;
            var parameters = new Dictionary<string, string>{
                    {"phoneNo", phoneNum},
                    {"tokenType", "3"},
                    {"appId", SettingInfo.appID.ToString()}
                };

            HttpResponseObj _responseObj = await TTHttp.Instance.POST(TTHttpURL.urlPhoneVerification, parameters, false);
            this.IsLoading = false;
            // Both a zero Code and IsSuccess are needed to count the request as successful.
            if (_responseObj.Code == 0 && _responseObj.IsSuccess)
            {
                OTPReturnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<VerificationReturnObj>(_responseObj.JsonData.ToString());
                lblSecurePin.Text = OTPReturnObject.SecureCode + " - ";
                // Starts the resend button model's timer with 300 and 1.
                btnOTPModel.StartTimer(300, 1, false);
                shudConfirmCancel = true;
                // The timestamp is taken after the reply arrives and is the base for the expiry
                // check in VerifyPin.
                dtCodeLastUpdate = DateTime.Now;

                // In builds that are not live, the pin is shown on screen.
                if (!SettingInfo.isLive)
                {
                    lblAlertVerificationCode.Text = OTPReturnObject.SecurePin;
                    lblAlertVerificationCode.IsVisible = true;
                }

                return true;
            }

            // On failure the previous reply, timestamp and timer are left unchanged.
            return false;
        }

        async void UpdateNewPassword()
        {
            this.IsLoading = true;
            // Built the same way as the phoneNo value sent when the code was requested.
            string username = PickerPhoneHeader.SelectedItem.itemKey.Substring(1) + EntryPhoneNum.Text;
            var parameters = new Dictionary<string, string> {
                    {"username", username},
                    {"tokenId", string.Format("{0}", OTPReturnObject.tokenId)},
                    {"password", CommonService.MD5Hash(EntryRetypePass.Text) ?? ""}
            };

            HttpResponseObj _responseObj = await TTHttp.Instance.POST(TTHttpURL.urlResetPassword, parameters, false);
            this.IsLoading = false;

            if (_responseObj.Code == 0 && _responseObj.IsSuccess)
            {
                SetSuccessView();
            }
            else
            {
                TTAlertBox_Dialog.ShowMsgDialog(EvmeZa.SystemService.ResourceLoader.Instance.GetString("alert"), EvmeZa.SystemService.ResourceLoader.Instance.GetString("reset_password_failed"), TTAlertType.Alert);
            }
        }

        async void BtnRequestOTP_Clicked(object sender, EventArgs e)
        {
            // The view change or the alert runs on the main thread once the request has finished.
            bool isSuccess = await GetOTPCode();
            Device.BeginInvokeOnMainThread(() =>
            {
                if (isSuccess)
                {
                    SetCodeView();
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(EvmeZa.SystemService.ResourceLoader.Instance.GetString("alert"), EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_contact_no_unregister"), TTAlertType.Alert);
                }
            });
        }

        void BtnResetPassword_Clicked(object sender, EventArgs e)
        {
            // Runs the same expiry and pin check as completing the pin entry.
            VerifyPin();
        }

        async void BtnResendOTP_Clicked(object sender, EventArgs e)
        {
            // The result is ignored; on success a new code, timestamp and timer replace the old
            // ones.
            await GetOTPCode();
        }

        void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            UpdateNewPassword();
        }

        async void BtnDone_Clicked(object sender, EventArgs e)
        {
            // Leaves the page from the success panel.
            await Navigation.PopAsync();
        }

        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Does nothing unless a ForgotPassword page is on the navigation stack.
            if (this.Navigation.NavigationStack.Any(x => x.GetType() == typeof(ForgotPassword)))
            {
                if (shudConfirmCancel)
                {
                    TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(EvmeZa.SystemService.ResourceLoader.Instance.GetString("cancel_reset"), EvmeZa.SystemService.ResourceLoader.Instance.GetString("msg_cancel_reset_password"), true, true, TTAlertType.Question);
                    dialog.AddButton(new TTAlertButton(EvmeZa.SystemService.ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default, async () =>
                    {
                        // Closes the popup dialog first, then leaves the page.
                        await PopupNavigation.Instance.PopAsync(true);
                        await Navigation.PopAsync();
                    }, null));
                    dialog.AddButton(new TTAlertButton(EvmeZa.SystemService.ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () =>
                    {
                        // Choosing no only closes the dialog and keeps the user on the current
                        // step.
                        dialog.Dismiss();
                    }, null));
                    dialog.Show(false);
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
        }
    }
}
