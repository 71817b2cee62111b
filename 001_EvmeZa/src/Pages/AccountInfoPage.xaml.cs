/*
 * Shows the signed-in user's account details: initials, full name, profile photo, username and
 * email. From the account rows the user can open pages that update the contact number, password or
 * email. Each update page gets a callback that sets shudPopPage. When this page appears again with
 * that flag set, it pops itself instead of refreshing. In offline mode the page returns straight
 * to the navigation root.
 */
using System;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountInfoPage : ContentPage
    {
        /// <summary>
        /// Set only by the callbacks passed to the update pages, and read in OnAppearing, which
        /// pops this page while it is true.
        /// </summary>
        private bool shudPopPage = false;
        public AccountInfoPage()
        {
            InitializeComponent();
            
            GridMain.InitLoader();
            // SetupData fills the labels from the cached profile model; OnAppearing later
            // overwrites them with the SettingInfo values.
            SetupProfilePhoto();
            SetupData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Offline mode leaves the account screen entirely before any labels are refreshed.
            if (App.IsOfflineMode)
            {
                Navigation.PopToRootAsync();
                return;
            }

            if (shudPopPage)
            {
                Navigation.PopAsync();
                return;
            }

            // Read again from SettingInfo on every appearance. A missing email shows as "-".
            lblUsernameVal.Text = "+" + SettingInfo.UserName;
            lblEmailVal.Text = string.IsNullOrEmpty(SettingInfo.Email)
                                    ? "-"
                                    : SettingInfo.Email;
        }

        private async void SetupProfilePhoto()
        {
            // Initials come from the first letter of each name, so "Ann" and "Lee" give "AL"; an
            // empty name adds nothing.
            string alias = string.IsNullOrEmpty(SettingInfo.FirstName) ? "" : SettingInfo.FirstName.Substring(0, 1);
            string lalias = string.IsNullOrEmpty(SettingInfo.LastName) ? "" : SettingInfo.LastName.Substring(0, 1);
            lblAlias.Text = alias + lalias;
            lblName.Text = SettingInfo.UserFullName;

            // A stored local copy of the photo is used first, and a shown image hides the initials
            // label.
            var filepath = CommonService.systemInfo.GetFileLocation(SettingInfo.ProfilePhoto, "", false, Constants.PROFILE_IMG);
            if (!string.IsNullOrEmpty(filepath))
            {
                ProfileImg.Source = ImageSource.FromFile(filepath);
                lblAlias.IsVisible = false;
            }
            else if (!string.IsNullOrEmpty(SettingInfo.ProfilePhoto))
            {
                // With no local file but a known photo name, the image is downloaded. If the
                // returned path is empty, the initials stay visible.
                var path = await CommonService.DownloadProfileImage(SettingInfo.ProfilePhoto);

                if (!string.IsNullOrEmpty(path))
                {
                    // The image is set on the main thread because this runs after an await inside
                    // an async void method.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProfileImg.Source = ImageSource.FromFile(path);
                        lblAlias.IsVisible = false;
                    });
                }
            }
            else
            {
                // With no photo name at all, the image view is hidden so only the initials show.
                ProfileImg.IsVisible = false;
            }
        }

        private void SetupData()
        {
            string email = Model.UserProfileModel.Instance.userProfileObj.accountInfo.email;

            lblUsernameVal.Text = "+" + Model.UserProfileModel.Instance.userProfileObj.accountInfo.username;
            lblEmailVal.Text = string.IsNullOrEmpty(email) ? "-" : email;
        }

        //Username
        void UsernameStack_Tapped(System.Object sender, System.EventArgs e)
        {
            var header = ResourceLoader.Instance.GetString("username") +" / "+ ResourceLoader.Instance.GetString("contact_no");
            var msg = ResourceLoader.Instance.GetString("msg_updatecontact_1") + "\n\n"
                    + ResourceLoader.Instance.GetString("msg_updatecontact_2") + "\n\n"
                    + ResourceLoader.Instance.GetString("msg_updatecontact_3");

            TTAlertBox_Dialog alertPopup = new TTAlertBox_Dialog(header, null, false, true);
            // Next opens the contact update page and then closes this alert.
            alertPopup.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("next"), TTAlertButtonType.Default, () =>
            {
                ShowUpdateContactPage();
                alertPopup.Dismiss();
            }));

            CustomLabel lblMsg = new CustomLabel()
            {
                Text = msg,
                TextColor = ColorExt.textDescColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = SettingInfo.Language.Equals(LanguageConstant.simChinese_code) ||
                                          SettingInfo.Language.Equals(LanguageConstant.traChinese_code) ? TextAlignment.Start : TextAlignment.Center,
                FontSize = 13
            };

            alertPopup.AddCustomView(lblMsg);
            alertPopup.Show(false);
        }

        private void ShowUpdateContactPage()
        {
            // Repeated taps cannot push a second copy of the page, because the stack is checked
            // first.
            if (!Navigation.NavigationStack.Any(x => x is UpdateUserContactPage))
                Navigation.PushAsync(new UpdateUserContactPage(() => { shudPopPage = true; }));
        }

        //Password
        void PasswordStack_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!Navigation.NavigationStack.Any(x => x is UpdateUserPasswordPage))
                Navigation.PushAsync(new UpdateUserPasswordPage(() => { shudPopPage = true; }));
        }

        //Email
        void EmailStack_Tapped(System.Object sender, System.EventArgs e)
        {
            if (!Navigation.NavigationStack.Any(x => x is UpdateUserEmailPage))
                Navigation.PushAsync(new UpdateUserEmailPage(() => { shudPopPage = true; }));
        }

        void HeaderBar_OnLeftBtnTapped(System.Object sender, System.EventArgs e)
        {
            // Header back button.
            Navigation.PopAsync();
        }
    }
}
