/*
 * Shows the signed-in user's name, gender, date of birth and account creation date, and lets the
 * user edit and save them. The constructor copies the stored profile into localData, fills the
 * controls from it and wires their handlers. Name edits update two validity flags, and
 * ValidateFields enables or dims the save button from them. Saving sends a PUT request with a
 * personalInfo object; on success it updates SettingInfo, leaves the page and broadcasts a
 * name-changed message, otherwise it shows an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class PersonalInfoPage : ContentPage
    {
        /// <summary>
        /// The name flags start true because the entries are prefilled. isDOBEdited decides whether
        /// the save sends the picker value or the original dob string.
        /// </summary>
        bool isFirstNameValid = true,
            isLastNameValid = true,
            isDOBEdited = false;

        /// <summary>
        /// Holds the profile values copied in SetupData; SetupControl reads them to fill the
        /// controls, and UpdatePersonalInfo resends its dob when the picker was not touched.
        /// </summary>
        UserPersonalInfo localData = new UserPersonalInfo();

        public PersonalInfoPage()
        {
            InitializeComponent();

            GridMain.InitLoader();
            SetupProfilePhoto();
            // SetupData must run before SetupControl, because SetupControl fills the controls from
            // localData.
            SetupData();
            SetupText();
            SetupControl();


        }
        void SetupText()
        {
            EntFirstName.LabelText = ResourceLoader.Instance.GetString("firstname");
            EntLastName.LabelText = ResourceLoader.Instance.GetString("lastname");
            PickerDateOfBirth.TitleText = ResourceLoader.Instance.GetString("date_of_birth");
            PickerGender.PickerTitle = ResourceLoader.Instance.GetString("gender");
            lblCreatedSince.Text = ResourceLoader.Instance.GetString("created_since");
            BtnSave.Text = ResourceLoader.Instance.GetString("save");
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Whenever the page appears in offline mode, the whole navigation stack is popped back
            // to the root page.
            if (App.IsOfflineMode)
            {
                Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// The initials label uses the first character of each name, e.g. "Ann" and "Lee" give
        /// "AL", and stays visible when no image loads. A local file is used first, then a download
        /// of the photo, otherwise the image view is hidden. Being async void, the constructor does
        /// not wait for the download.
        /// </summary>
        async void SetupProfilePhoto()
        {
            //Load Profile Image
            var firstNameInitial = String.IsNullOrEmpty(SettingInfo.FirstName) ? "" : SettingInfo.FirstName.Substring(0, 1);
            var lastNameInitial = String.IsNullOrEmpty(SettingInfo.LastName) ? "" : SettingInfo.LastName.Substring(0, 1);
            lblAlias.Text = firstNameInitial + lastNameInitial;
            lblName.Text = SettingInfo.UserFullName;
            string filePath = CommonService.systemInfo.GetFileLocation(SettingInfo.ProfilePhoto, "", false, Constants.PROFILE_IMG);

            if (!string.IsNullOrEmpty(filePath))
            {
                ProfileImg.Source = ImageSource.FromFile(filePath);
                lblAlias.IsVisible = false;
            }
            else if (!string.IsNullOrEmpty(SettingInfo.ProfilePhoto))
            {
                string path = await CommonService.DownloadProfileImage(SettingInfo.ProfilePhoto);
                filePath = path;
                if (!string.IsNullOrEmpty(filePath))
                {
                    // The image from the download is applied on the main thread because it arrives
                    // after an await.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProfileImg.Source = ImageSource.FromFile(filePath);
                        lblAlias.IsVisible = false;
                    });
                }
            }
            else
            {
                ProfileImg.IsVisible = false;
            }
        }

        void SetupControl()
        {
            EntFirstName.Text = localData.firstName;
            // The text-changed handlers are attached after the prefilled value is set, so the
            // flags keep their true start values until the user edits a field.
            EntFirstName.EntryText.TextChanged += EntryFirstName_TextChanged;
            EntLastName.Text = localData.lastName;
            EntLastName.EntryText.TextChanged += EntryLastName_TextChanged;

            // Any selection marks the date as edited, so saving converts the picker value to UTC
            // with TTDateTime.ConvertToAPIStr. Otherwise the original dob string is resent
            // unchanged.
            PickerDateOfBirth.onSelectionChanged += (object s, DateEventArg e) =>
            {
                isDOBEdited = true;
            };

            // UpdatePersonalInfo maps key "0" back to "Male" and any other key to "Female".
            Item male = new Item("0", ResourceLoader.Instance.GetString("male"));
            Item female = new Item("1", ResourceLoader.Instance.GetString("female"));
            List<Item> data = new List<Item> { male, female };
            PickerGender.ItemSource = data;

            // The comparison ignores case. Any non-empty value other than "female" selects male,
            // and an empty value also defaults to male.
            if (!string.IsNullOrEmpty(localData.gender))
                PickerGender.SelectedItem = localData.gender.ToLower()
                                                            .Equals("female") ? female : male;
            else
                PickerGender.SelectedItem = male;



            if (!string.IsNullOrEmpty(localData.dob))
            {
                // The stored dob is parsed with the invariant culture and shown in local time.
                // Convert.ToDateTime throws a FormatException on a string it cannot parse.
                DateTime parsedDate = Convert.ToDateTime(localData.dob, CultureInfo.InvariantCulture);
                PickerDateOfBirth.Value = parsedDate.ToLocalTime();
            }

            lblCreatedSinceVal.Text = localData.createdSince;

        }

        void EntryFirstName_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            isFirstNameValid = !string.IsNullOrWhiteSpace(EntFirstName.Text);

            if (!isFirstNameValid)
            {
                EntFirstName.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntFirstName.HideAlertText();
            }

            ValidateFields();
        }
        void EntryLastName_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            isLastNameValid = !string.IsNullOrWhiteSpace(EntLastName.Text);

            if (!isLastNameValid)
            {
                EntLastName.ShowAlertText(ResourceLoader.Instance.GetString("msg_requiredfield"));
            }
            else
            {
                EntLastName.HideAlertText();
            }

            ValidateFields();
        }

        /// <summary>
        /// Save stays usable only while both names contain a non-whitespace character. At 0.4
        /// opacity, InputTransparent also stops taps from reaching the button.
        /// </summary>
        void ValidateFields()
        {
            var isAllFieldValid = isFirstNameValid && isLastNameValid;
            BtnSave.Opacity = isAllFieldValid ? 1 : 0.4;
            BtnSave.InputTransparent = isAllFieldValid ? false : true;
        }

        void SetupData()
        {
            UserProfileReturnObj userProfileObj = UserProfileModel.Instance.userProfileObj;
            localData.firstName = userProfileObj.personalInfo.firstName;
            localData.lastName = userProfileObj.personalInfo.lastName;
            localData.gender = userProfileObj.personalInfo.gender;
            localData.dob = userProfileObj.personalInfo.dob;
            // An empty creation date is shown as "-". Otherwise it is parsed with the invariant
            // culture and reformatted with TTDateTime.getDateFormat(-1).
            if (string.IsNullOrEmpty(userProfileObj.personalInfo.createdSince))
                localData.createdSince = "-";
            else
            {
                DateTime createdDate = Convert.ToDateTime(userProfileObj.personalInfo.createdSince, CultureInfo.InvariantCulture);
                localData.createdSince = createdDate.ToString(TTDateTime.getDateFormat(-1));
            }
        }

        /// <summary>
        /// Called from the save click without await. The loader stays shown until the PUT returns.
        /// The names are sent exactly as typed.
        /// </summary>
        async void UpdatePersonalInfo()
        {
            GridMain.IsLoading = true;

            Dictionary<string, string> personalInfoDict = new Dictionary<string, string>
            {
                { "firstName" , EntFirstName.Text},
                { "lastName" , EntLastName.Text},
                { "gender" , PickerGender.SelectedItem.itemKey.Equals("0") ? "Male" : "Female"},
                { "dob" ,isDOBEdited?  TTDateTime.ConvertToAPIStr( PickerDateOfBirth.Value.ToUniversalTime())  :localData.dob}
            };

            Dictionary<string, object> bodyJson = new Dictionary<string, object>
            {
                { "personalInfo" , personalInfoDict}
            };
            String body = CommonService.SerializeDict(bodyJson);

            var url = TTHttpURL.urlUpdateProfile;

            HttpResponseObj resObj = await TTHttp.Instance.PUT(url, true, body);
            GridMain.IsLoading = false;
            // Success needs both a successful HTTP response and a result code of 0. Only the names
            // and gender are copied into SettingInfo, and StoreCurrentSetting then persists them.
            if (resObj.IsSuccess && resObj.Code == 0)
            {
                SettingInfo.FirstName = EntFirstName.Text;
                SettingInfo.LastName = EntLastName.Text;
                SettingInfo.Gender = PickerGender.SelectedItem.itemKey.Equals("0") ? "Male" : "Female";
                SettingInfo.StoreCurrentSetting();

                Device.BeginInvokeOnMainThread(() =>
                {
                  Navigation.PopAsync();
                });

                // Sent after the pop is queued, so listeners can refresh any displayed user name.
                MessagingCenter.Send<string>(Constants.APP_USERNAMECHANGED_MSG, Constants.APP_USERNAMECHANGED_MSG);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                });
            }



        }

        void SaveBtn_Clicked(System.Object sender, System.EventArgs e)
        {
            UpdatePersonalInfo();
        }
        async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when a page lies beneath this one on the navigation stack.
            if (Navigation.NavigationStack.Count >= 2)
            {
                await Navigation.PopAsync();
            }
        }
    }
}
