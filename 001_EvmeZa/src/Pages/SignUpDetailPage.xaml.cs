/*
 * Code-behind for a sign-up form that collects first name, last name, email, car plate, date of
 * birth and a password twice. Each entry's TextChanged handler sets its own validity flag and
 * alert text, then calls ValidateFields, which enables the submit button only when all six text
 * flags are true. Completed handlers pass focus forward through the fields in order, and Done on
 * the retype field submits the form. RegisterUser sends the data with the token and phone number
 * given to the constructor, then either opens the main tabbed page or shows an alert for the
 * returned code.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.Effect;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpDetailPage : ContentPage
    {
        /// <summary>
        /// Only isDOBValid starts true; the other flags start false, so submit stays disabled until
        /// each text field has passed its own TextChanged check at least once.
        /// </summary>
        bool isFirstNameValid, isLastNameValid, isEmailValid, isCarPlateValid, isPasswordValid, isRetypeValid, isDOBValid = true;

        /// <summary>
        /// The token and phone number come from the constructor and are read only by RegisterUser.
        /// </summary>
        int tokenId;
        string phoneNo;

        public SignUpDetailPage(int tokenid, string phoneno)
        {
            tokenId = tokenid;
            phoneNo = phoneno;
            // InitializeComponent must run before SetupControl, because the named controls that
            // SetupControl subscribes to are created here.
            InitializeComponent();
            SetupControl();
            updateBtn(false);
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Handlers attach to each custom control's inner EntryText. All six entries share one
        /// Focused and one Unfocused handler, which toggle the header.
        /// </summary>
        private void SetupControl()
        {
            BtnSubmit.Clicked += BtnSubmit_Clicked;

            EntryFirstName.EntryText.Completed +=  EntryFirstName_Completed;
            EntryFirstName.EntryText.TextChanged += FirstName_TextChanged;
            EntryFirstName.EntryText.Focused += EntryText_Focused;
            EntryFirstName.EntryText.Unfocused += EntryText_Unfocused;

            EntryPassword.EntryText.TextChanged += Password_TextChanged;
            EntryPassword.EntryText.Completed += EntryPassword_Completed;
            EntryPassword.EntryText.Focused += EntryText_Focused;
            EntryPassword.EntryText.Unfocused += EntryText_Unfocused;

            EntryRetypePassword.EntryText.TextChanged += Retype_TextChanged;
            EntryRetypePassword.EntryText.Completed += EntryRetype_Completed;
            EntryRetypePassword.EntryText.Focused += EntryText_Focused;
            EntryRetypePassword.EntryText.Unfocused += EntryText_Unfocused;

            EntryLastName.EntryText.Focused += EntryText_Focused;
            EntryLastName.EntryText.Unfocused += EntryText_Unfocused;
            EntryLastName.EntryText.TextChanged += LastName_TextChanged;
            EntryLastName.EntryText.Completed += EntryLastName_Completed;

            EntryEmail.EntryText.TextChanged += EntryEmail_TextChanged;
            EntryEmail.EntryText.Completed += EntryEmail_Completed;
            EntryEmail.EntryText.Focused += EntryText_Focused;
            EntryEmail.EntryText.Unfocused += EntryText_Unfocused;


            // The car plate gets an all-capitals effect and a 20-character limit on the inner
            // entry.
            EntryCarPlate.EntryText.Effects.Add(new EntryAllCapitalEffect());
            EntryCarPlate.EntryText.Completed += EntryCarPlate_Completed;
            EntryCarPlate.EntryText.Focused += EntryText_Focused;
            EntryCarPlate.EntryText.Unfocused += EntryText_Unfocused;
            EntryCarPlate.EntryText.TextChanged += EntryCarPlate_TextChanged;
            EntryCarPlate.EntryText.MaxLength = 20;

        }

        /// <summary>
        /// Completed handlers form a chain: first name, last name, email, car plate, password,
        /// retype, then submit. Each step calls the next field's Stack_Tapped only when the current
        /// field is valid, so an invalid field holds the chain.
        /// </summary>
        private void EntryEmail_Completed(object sender, EventArgs e)
        {
            if (isEmailValid)
            {
                EntryCarPlate.Stack_Tapped(null, EventArgs.Empty);
            }
        }

        private void EntryEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A non-matching address clears the flag and shows the invalid-email alert on every
            // keystroke until the text matches.
            if (Constant.Constants.EmailRegex.IsMatch(EntryEmail.Text))
            {
                isEmailValid = true;
                EntryEmail.HideAlertText();
            }
            else
            {
                isEmailValid = false;
                EntryEmail.ShowAlertText(ResourceLoader.Instance.GetString("msg_invalid_email"));
            }
            ValidateFields();
        }

        private void EntryCarPlate_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(EntryCarPlate.Text))
            {
                isCarPlateValid = true;
                EntryCarPlate.HideAlertText();
            }
            else
            {
                isCarPlateValid = false;
                EntryCarPlate.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            ValidateFields();
        }

        private void EntryCarPlate_Completed(object sender, EventArgs e)
        {
            if (isCarPlateValid)
            {
                EntryPassword.Stack_Tapped(null, EventArgs.Empty);
            }
        }

        private void EntryRetype_Completed(object sender, EventArgs e)
        {
            // A button that is not input-transparent counts as enabled here, so Done on the retype
            // field submits only in that state.
            if (!BtnSubmit.InputTransparent)
            {
                BtnSubmit_Clicked(null, EventArgs.Empty);
            }
        }

        private void EntryPassword_Completed(object sender, EventArgs e)
        {
            if (isPasswordValid)
            {
                EntryRetypePassword.Stack_Tapped(null, EventArgs.Empty);
            }
        }

        private void EntryFirstName_Completed(object sender, EventArgs e)
        {
            if (isFirstNameValid)
            {               
                EntryLastName.Stack_Tapped(null, EventArgs.Empty);
            }

        }

        private void EntryLastName_Completed(object sender, EventArgs e)
        {
            if (isLastNameValid)
            {
                EntryEmail.Stack_Tapped(null, EventArgs.Empty);
            }
        }

        private void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            RegisterUser();
        }

        private void Retype_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateRetype();
        }

        /// <summary>
        /// Runs both on retype edits and after a valid password edit, so changing the first
        /// password rechecks a retype that was already entered.
        /// </summary>
        private void ValidateRetype()
        {
            // An empty retype clears the flag but leaves any existing alert as it was.
            if (string.IsNullOrEmpty(EntryRetypePassword.Text))
            {
                isRetypeValid = false;
                ValidateFields();
                return;
            }

            if (EntryRetypePassword.Text.Equals(EntryPassword.Text))
            {
                isRetypeValid = true;
                EntryRetypePassword.HideAlertText();
            }
            else
            {
                isRetypeValid = false;
                // The mismatch alert appears only while the password itself is valid. For example,
                // with password "Abc12345" valid and retype "Abc1234", the mismatch alert shows;
                // typing "5" then matches and hides it.
                if (isPasswordValid)
                {
                    EntryRetypePassword.ShowAlertText(ResourceLoader.Instance.GetString("password_mismatch"));
                }
            }

            ValidateFields();
        }

        private void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(EntryPassword.Text))
            {
                isPasswordValid = false;
                EntryPassword.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else if (!Constant.Constants.PasswordRegex.IsMatch(EntryPassword.Text))
            {
                // A non-empty password that fails PasswordRegex gets the format message instead of
                // the required-field message.
                isPasswordValid = false;
                EntryPassword.ShowAlertText(ResourceLoader.Instance.GetString("msg_password_invalidformat"));
            }
            else
            {
                isPasswordValid = true;
                // ValidateRetype calls ValidateFields itself, so on this branch ValidateFields
                // runs twice; the second call gives the same result.
                ValidateRetype();
                EntryPassword.HideAlertText();
            }


            ValidateFields();

        }

        private void LastName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(EntryLastName.Text))
            {
                isLastNameValid = true;
                EntryLastName.HideAlertText();
            }
            else
            {
                isLastNameValid = false;
                EntryLastName.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }

            ValidateFields();
        }

        private void FirstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(EntryFirstName.Text))
            {
                isFirstNameValid = true;
                EntryFirstName.HideAlertText();
            }
            else
            {
                isFirstNameValid = false;
                EntryFirstName.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }

            ValidateFields();
        }

        private void EntryText_Unfocused(object sender, FocusEventArgs e)
        {
            // Unfocusing restores the title and header and centres the content again.
            lblTitle.IsVisible = true;
            HeaderImageStack.IsVisible = true;
            StackContent.VerticalOptions = LayoutOptions.CenterAndExpand;
        }

        private void EntryText_Focused(object sender, FocusEventArgs e)
        {
            // While any entry has focus, the title and header image are hidden and the content is
            // pinned to the top.
            lblTitle.IsVisible = false;
            HeaderImageStack.IsVisible = false;
            StackContent.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        private void PickerDateOfBirth_onSelectionChanged(object sender, DateEventArg e)
        {
            // An empty DateString counts as no date. The flag feeds only the focus jump to the
            // password field below; ValidateFields reads the six text-field flags.
            isDOBValid = !string.IsNullOrEmpty(e.DateString);
            ValidateFields();
            if (isDOBValid)
            {
                EntryPassword.Stack_Tapped(null, EventArgs.Empty);
            }
        }

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void ValidateFields()
        {
            // Submit is enabled only when all six text flags are true; any single false flag
            // disables it.
            bool enable = isFirstNameValid && isLastNameValid && isCarPlateValid && isEmailValid && isPasswordValid && isRetypeValid;
            updateBtn(enable);
        }

        private void updateBtn(bool enable)
        {
            // IsSetDisabled takes the inverse of enable.
            BtnSubmit.IsSetDisabled = !enable;
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The loading view is shown before the
        /// network call and dismissed on every branch of the switch.
        /// </summary>
        public async void RegisterUser()
        {
            await TTLoadingView.ShowLoading();

            // Substring(1) drops the first character of phoneNo, so phoneNo must have at least one
            // character or this throws. The password is sent as CommonService.MD5Hash of the
            // entered text, and the date comes from PickerDateOfBirth.Value.
            int resultCode = await TTAuthentication.Instance.RegisterUser(tokenId,phoneNo.Substring(1), EntryFirstName.Text, EntryLastName.Text, PickerDateOfBirth.Value, EntryCarPlate.Text, CommonService.MD5Hash(EntryPassword.Text), EntryEmail.Text);

            switch (resultCode)
            {
                // On code 0 the main tabbed page is set before the loading view is dismissed.
                case 0:
                    App.Instance.SetMainTabbedPage(true);
                    await TTLoadingView.Dismiss();
                    break;
                // Codes 29, 30 and 31 each dismiss the loading view, then show a specific alert
                // for a phone number and email both in use, a phone number in use, or an email in
                // use.
                case 29://phone no and email used
                    await TTLoadingView.Dismiss();
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("err_phoneno_email_used"), TTAlertType.Alert);
                    break;
                case 30://phone no used
                    await TTLoadingView.Dismiss();
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("err_phoneno_used"), TTAlertType.Alert);
                    break;
                case 31://email used
                    await TTLoadingView.Dismiss();
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("err_email_used"), TTAlertType.Alert);
                    break;
                // Any other code, including negative or unknown values, shows the generic
                // registration-failure alert.
                default:
                    await TTLoadingView.Dismiss();
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("registration_fail"), TTAlertType.Alert);
                    break;
            }



        }
    }
}
