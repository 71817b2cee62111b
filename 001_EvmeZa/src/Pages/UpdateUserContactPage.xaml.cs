/*
 * Lets a signed-in user change their contact number, which also becomes their username, in three
 * steps shown by toggling page-model stacks: enter the number, enter the OTP, then see a success
 * screen. Submitting a number calls RequestOTP, which posts to the phone-verification endpoint and
 * keeps the returned verification object and request time. VerifyPin checks the entered pin
 * against that object's SecurePin and expiry on the device, then UpdateUserContact sends its
 * tokenId with the new username in a profile PUT. The shudConfirmCancel flag decides whether
 * leaving the page asks for confirmation.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace EvmeZa.Pages
{
    public partial class UpdateUserContactPage : ContentPage
    {
        #region Variables
        /// <summary>
        /// True from a successful OTP request until the profile update succeeds; while set, the
        /// header back action shows a confirmation dialog instead of popping straight away.
        /// </summary>
        private bool shudConfirmCancel = false;

        private CountryListObj countryData;
        /// <summary>
        /// Verification response from the last successful OTP request: VerifyPin reads its
        /// SecurePin and expiredDuration, and UpdateUserContact sends its tokenId.
        /// </summary>
        private VerificationReturnObj NewPhoneOTPObj;

        /// <summary>
        /// Local time of the last successful OTP request, used as the start of the expiry window in
        /// VerifyPin.
        /// </summary>
        private DateTime dtOTPRequested;

        private String newPhoneNum;

        BtnOTPModel btnOTPModel;

        /// <summary>
        /// Called before the page pops through Done or a confirmed cancel; a plain back with no
        /// pending OTP does not call it.
        /// </summary>
        System.Action PopAction;
        
        #endregion
        #region Constructor
        public UpdateUserContactPage(Action popAction = null)
        {
            PopAction = popAction;

            // InitializeComponent must run first because every setup call below uses controls
            // declared in the XAML.
            InitializeComponent();
            GridMain.InitLoader();
            SetupOTPBtn();
            // This is async void, so the constructor returns before country data arrives and
            // SetupText runs meanwhile.
            SetupControl();
            SetupText();
        }
        #endregion
        #region Override
        void SetupText()
        {
            var joinUsernameKey = $"{ResourceLoader.Instance.GetString("username")} / {ResourceLoader.Instance.GetString("contact_no")}";

            lblUsername_OTPStack.Text = joinUsernameKey;
            lblKeyInOTPDesc.Text = ResourceLoader.Instance.GetString("enter_the_otp_sent_to");
            lblResendOTPDesc.Text = ResourceLoader.Instance.GetString("msg_resend_otp");

            lblUsername_NewContactStack.Text = joinUsernameKey;
            lblNewContactDesc.Text = ResourceLoader.Instance.GetString("msg_insert_newcontact");

            SubmitContactBtn.Text = ResourceLoader.Instance.GetString("request_otp");

            lblCompleteTitle.Text = ResourceLoader.Instance.GetString("success");
            lblCompleteDesc.Text = ResourceLoader.Instance.GetString("msg_updatecontact_success");

            ActionBtn.Text = ResourceLoader.Instance.GetString("next");
            DoneBtn.Text = ResourceLoader.Instance.GetString("done");

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // In offline mode the page cannot reach the server, so it returns to the root page
            // whenever it appears.
            if (App.IsOfflineMode)
            {
                Navigation.PopToRootAsync();
            }

        }

        /// <summary>
        /// Returns true to suppress the default back navigation and reuse the header button's
        /// confirm-or-pop logic.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            HeaderBar_OnLeftBtnTapped(null, EventArgs.Empty);
            return true;
        }

        async void SetupControl()
        {
            PinEntry.PinCompleted += (s, e) => VerifyPin();

            EntryContact.EntryContent.TextChanged += (s, e) =>
            {
                // Enables submit only when the length lies within the selected country's range,
                // e.g. with min 9 and max 10, 8 characters disable it and 9 or 10 enable it.
                var canContinue = !String.IsNullOrEmpty(EntryContact.Text) && 
                                  EntryContact.Text.Length >= countryData.min && 
                                  EntryContact.Text.Length <= countryData.max;

                SubmitContactBtn.IsSetDisabled = !canContinue;
            };

            // The loader is shown only when nothing is cached; otherwise GetCountryObj is awaited
            // without the loader.
            if (CommonService.countryData == null)
            {
                GridMain.IsLoading = true;
                countryData = await CommonService.GetCountryObj();
                GridMain.IsLoading = false;
            }
            else
            {
                countryData = await CommonService.GetCountryObj();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                EntryContact.ItemSource = countryData.CountryPhoneList;
                EntryContact.SelectedItem = countryData.DefaultCountryPhone;
            });
        }

        void SetupOTPBtn()
        {
            btnOTPModel = new BtnOTPModel(ResourceLoader.Instance.GetString("resend_code"), ResourceLoader.Instance.GetString("resend_code"));
            btnOTPModel.IsEnable = true;

            // Binds the button's disabled state to the model's Transparent property and its text
            // to LabelText, so the countdown in BtnOTPModel drives both.
            BtnResendOTP.SetBinding(ButtonBorder.IsSetDisabledProperty, "Transparent");
            BtnResendOTP.SetBinding(Button.TextProperty, "LabelText");
            BtnResendOTP.BindingContext = btnOTPModel;
        }

        async void RequestOTP()
        {
            // The countdown starts before the request is sent, so it runs even when the request
            // fails.
            btnOTPModel.StartTimer(300, 1f, false); //5 * 60
            PinEntry.ResetPin();

            GridMain.IsLoading = true;

            // Drops the first character of the entry's full text before sending it as phoneNo.
            var contactNo = EntryContact.FullText.Substring(1);

            var parameter = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "phoneNo",contactNo },
                { "tokenType", "4" },
                { "appId", SettingInfo.appID.ToString() }
            };

            var apiReturn = await TTHttp.Instance
                .POST(TTHttpURL.urlPhoneVerification, parameter, true);

            GridMain.IsLoading = false;

            // Code 0 moves to the OTP step; code 5 shows the number-already-used alert; any other
            // result shows the generic OTP failure.
            if (apiReturn.IsSuccess && apiReturn.Code == 0)
            {
                shudConfirmCancel = true;

                dtOTPRequested = DateTime.Now;

                pageModel.ShowEntryOTPStack = true;
                pageModel.ShowEntryContactStack = false;
                // newPhoneNum already has its first character removed, so the plus sign is added
                // back for display.
                pageModel.OTPSentTo = $"+{newPhoneNum}";

                try
                {
                    // If the response JSON cannot be parsed, the same number-already-used alert as
                    // code 5 is shown, although the OTP stack has already been switched in.
                    NewPhoneOTPObj = Newtonsoft.Json.JsonConvert.DeserializeObject<VerificationReturnObj>(apiReturn.JsonData.ToString());
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("err_phoneno_used"), TTAlertType.Alert);
                    });
                }

                // Outside live builds the OTP field is prefilled with the pin the server returned.
                if(!SettingInfo.isLive)
                    pageModel.OTPCode = NewPhoneOTPObj.SecurePin;
            }
            else if (apiReturn.Code == 5)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("err_phoneno_used"), TTAlertType.Alert);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("err_otp_fail"), TTAlertType.Alert);
                });
            }

        }

        /// <summary>
        /// Runs from both PinCompleted and the submit button, and checks the pin on the device
        /// without a server call.
        /// </summary>
        void VerifyPin()
        {
            // Takes a local copy so a resend that replaces the field cannot swap the object
            // between the expiry check and the pin check.
            var localOTPObj = NewPhoneOTPObj;

            // Example: requested at 10:00 with expiredDuration 5 gives 10:05, so a pin entered at
            // 10:06 is rejected and the entry is cleared.
            var OTPExpiredDate = dtOTPRequested.AddMinutes(localOTPObj.expiredDuration);

            if (DateTime.Now > OTPExpiredDate)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_otp_expired"), TTAlertType.Alert);
                PinEntry.ResetPin();
            }
            else
            {
                if (PinEntry.Pin.Equals(localOTPObj.SecurePin))
                {
                    UpdateUserContact();
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("verification_failed"), ResourceLoader.Instance.GetString("err_invalid_pin"), TTAlertType.Alert);
                    PinEntry.ResetPin();

                }
            }
        }

        async void UpdateUserContact()
        {
            GridMain.IsLoading = true;

            // The username is read again from the entry rather than from newPhoneNum, using the
            // same first-character trim.
            var newUsername = EntryContact.FullText.Substring(1);

            var postData2 = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "verificationId" , $"{NewPhoneOTPObj.tokenId}" },
                { "userName" , $"{newUsername}" },
            };

            // The body nests the verification id and username under accountInfo.
            var postData1 = new System.Collections.Generic.Dictionary<string, object>()
            {
                { "accountInfo" , postData2 },
            };

            var json = CommonService.SerializeDict(postData1);

            // ConfigureAwait(false) lets the rest run off the UI thread, which is why the
            // page-model changes below go through BeginInvokeOnMainThread.
            var responseObj = await TTHttp.Instance.PUT(TTHttpURL.urlUpdateProfile, true, json).ConfigureAwait(false);

            if (responseObj.IsSuccess && responseObj.Code == 0)
            {
                // The new username is stored locally before the success screen is shown and before
                // other listeners are told of the change.
                SettingInfo.UserName = newUsername;
                SettingInfo.StoreCurrentSetting();
                    
                GridMain.IsLoading = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    pageModel.ShowEntryOTPStack = false;
                    pageModel.ShowEntryContactStack = false;
                    pageModel.ShowSuccessStack = true;

                    shudConfirmCancel = false;
                });

                // Tells subscribers of the username-change message that the stored username has
                // changed.
                MessagingCenter.Send(Constants.APP_USERNAMECHANGED_MSG, Constants.APP_USERNAMECHANGED_MSG);
            }
            else
            {
                GridMain.IsLoading = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }
        }
        
        #endregion

        #region Button Event
        void SubmitOTP_Clicked(object sender, EventArgs e) => VerifyPin();

        async void Done_Clicked(object sender, EventArgs e)
        {
            // Pops only when more than two pages are on the stack; otherwise Done does nothing,
            // not even PopAction.
            if (Navigation.NavigationStack.Count > 2)
            {
                PopAction?.Invoke();

                await Navigation.PopAsync();
            }
        }

        async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (shudConfirmCancel)
            {
                TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("cancel_reset"), ResourceLoader.Instance.GetString("msg_cancel_update_contact"), true, true, TTAlertType.Question);

                dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default,
                    async () =>
                    {
                        PopAction?.Invoke();

                        // The dialog popup is closed before the page is popped, so the popup is
                        // not left over the page underneath.
                        await PopupNavigation.Instance.PopAsync();
                        await Navigation.PopAsync();
                    }));

                dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default,
                    () =>
                    {
                        dialog.Dismiss();
                    }));

                dialog.Show(false);
            }
            else
            {
                if (Navigation.NavigationStack.Count > 2)
                    await Navigation.PopAsync();
            }
        }

        void BtnResendOTP_Clicked(object sender, EventArgs e) => RequestOTP();
        #endregion

        #region Contact Page
        void SubmitContactBtn_Clicked(object sender, EventArgs e)
        {
            // Kept only for the "sent to" label; UpdateUserContact reads the entry again.
            newPhoneNum = EntryContact.FullText.Substring(1);
            RequestOTP();
        }
        #endregion

    }
}
