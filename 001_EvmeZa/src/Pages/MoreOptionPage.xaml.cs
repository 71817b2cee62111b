/*
 * Shows the user's initials, name, phone number and profile photo above a curved header, plus a
 * list of options that open other pages. The constructor fills the UI from stored settings and
 * subscribes to name-change and photo-change messages so the header stays current. On the first
 * appearance while online, a background task loads profile data and downloads a new photo only
 * when the server filename differs from the stored one. The photo and the initials label are shown
 * one at a time. Most navigation handlers look at the navigation stack before pushing, so repeated
 * taps don't stack duplicate pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.Object;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreOptionPage : ContentPage
    {
        /// <summary>
        /// Set on the first online OnAppearing so the server photo check runs once per page
        /// instance, not each time the user returns from a child page.
        /// </summary>
        bool IsUpdatedPhoto = false;

        public MoreOptionPage()
        {
            InitializeComponent();

            GridMain.isNeedBtnBack = true;
            GridMain.InitLoader();

            SetupControl();
            SetupName();
            SetupProfilePhoto();

            // SetupName writes to labels, so it is sent to the main thread because the message may
            // arrive on a background thread.
            MessagingCenter.Subscribe<string>("MoreOptionPage", Constant.Constants.APP_USERNAMECHANGED_MSG, msg => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetupName();
                });
            });

            // The path from the message is passed straight through, so SetupProfilePhoto shows
            // that file and skips the stored-filename lookup. It handles main-thread dispatch
            // itself.
            MessagingCenter.Subscribe<string, string>("MoreOptionPage", Constant.Constants.APP_USERPHOTOCHANGED_MSG, (msg, filePath) => {
                SetupProfilePhoto(filePath);
            });
        }

        /// <summary>
        /// Runs inside Task.Run, and ConfigureAwait(false) keeps the continuations off the UI
        /// thread. That is why every UI change below goes through BeginInvokeOnMainThread.
        /// </summary>
        async void CheckProfileImage()
        {
            bool success = await UserProfileModel.Instance.GetUserProfileData().ConfigureAwait(false);
            if (success)
            {
                string photoNewFilename = UserProfileModel.Instance.userProfileObj.personalInfo.photoFile;

                if (!string.IsNullOrEmpty(photoNewFilename))
                {
                    // Only the last '/' segment is compared and stored, so a server value of
                    // "photos/a1.jpg" becomes "a1.jpg".
                    string photoNewFile = photoNewFilename.Split('/').Last();

                    // The new filename is saved to settings before the download starts, so a later
                    // SetupProfilePhoto call looks for this name.
                    if (!photoNewFile.Equals(General.SettingInfo.ProfilePhoto))
                    {
                        General.SettingInfo.ProfilePhoto = photoNewFile;
                        General.SettingInfo.StoreCurrentSetting();

                        string savedImageFile = await CommonService.DownloadProfileImage(photoNewFile);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProfileImg.Source = ImageSource.FromFile(savedImageFile);
                            lblAlias.IsVisible = false;
                            ProfileImg.IsVisible = true;
                        });
                    }
                }
                else if(!string.IsNullOrEmpty(General.SettingInfo.ProfilePhoto))
                {
                    // The server has no photo but a local filename is still stored, so the setting
                    // is cleared and the initials are shown again.
                    General.SettingInfo.ProfilePhoto = "";
                    General.SettingInfo.StoreCurrentSetting();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProfileImg.Source = null;
                        lblAlias.IsVisible = true;
                        ProfileImg.IsVisible = false;
                    });
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Offline mode never sets the flag, so the check can still run on a later appearance
            // once the app is online.
            if (!App.IsOfflineMode && IsUpdatedPhoto == false)
            {
                IsUpdatedPhoto = true;
                Task.Run(() =>
                {
                    CheckProfileImage();
                });
            }
        }

        void SetupControl()
        {
            cvPageOptions.ItemsSource = new List<CollectionPageObj>(){
                new CollectionPageObj("bills", ImageExt.Icon_Page_Bill, MorePageEnum.Bill),
                new CollectionPageObj("settings", ImageExt.Icon_Page_Setting, MorePageEnum.Settings),
                new CollectionPageObj("contact_parking_office", ImageExt.Icon_Page_Contact_Office, MorePageEnum.ContactParkingOffice),
            };

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            // Dividing by density turns pixels into layout units. For example, 1080 px at density
            // 3 gives 360.
            var windowWidth = mainDisplayInfo.Width / mainDisplayInfo.Density;
            var windowHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;
            // The rectangle covers the top eighth of the screen. The ellipse is centred on its
            // bottom edge with a horizontal radius of half the width, so the whole shape bulges
            // downward. With a height of 640, the rectangle is 80 tall and the ellipse reaches 80
            // + 60 = 140.
            var curveHeight = windowHeight / 8;
            var curveWidth = windowWidth / 2;

            curvePath.Data = new GeometryGroup
            {
                Children = {
                    new RectangleGeometry{ Rect = new Rect(0, 0, windowWidth, curveHeight) },
                    new EllipseGeometry{ Center = new Point(curveWidth, curveHeight), RadiusX = curveWidth, RadiusY = curveHeight - 20}
                },
                FillRule = FillRule.Nonzero
            };
        }

        private async void StackUserInfo_Tapped(object sender, EventArgs e)
        {
            if (!App.IsOfflineMode)
            {
                // Stops a double tap from pushing a second ProfilePage while the first push is
                // still in progress.
                if (!Navigation.NavigationStack.Any(x => x is ProfilePage))
                {
                    await Navigation.PushAsync(new ProfilePage());
                }
            }
        }

        private void cvPageOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with an empty selection, and
            // this return ignores that second call. Clearing it also lets the same option be
            // tapped again.
            if (e.CurrentSelection.Count == 0)
            {
                return;
            }
            else
            {
                cvPageOptions.SelectedItem = null;
            }

            // The item is read from the event args because SelectedItem has already been set to
            // null.
            CollectionPageObj item = (CollectionPageObj)e.CurrentSelection[0];

            switch (item.MoreType)
            {
                case MorePageEnum.Bill:
                    if (!Navigation.NavigationStack.Any(x => x is ParkingBillPage))
                    {
                        Navigation.PushAsync(new ParkingBillPage());
                    }
                    break;
                case MorePageEnum.Settings:
                    if (!Navigation.NavigationStack.Any(x => x is SettingPage))
                    {
                        Navigation.PushAsync(new SettingPage());
                    }
                    break;
                case MorePageEnum.FAQ:
                    {
                        // The language code is compared without regard to case. Both Chinese codes
                        // open the same FAQ link, Malay has its own, and any other value falls
                        // back to the default link.
                        var language = General.SettingInfo.Language;

                        if (string.Equals(language, LanguageConstant.simChinese_code, StringComparison.CurrentCultureIgnoreCase) ||
                            string.Equals(language, LanguageConstant.traChinese_code, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Launcher.OpenAsync(new Uri(TTHttpURL.companyFAQ_CN));
                        }
                        else if (string.Equals(language, LanguageConstant.malay_code, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Launcher.OpenAsync(new Uri(TTHttpURL.companyFAQ_MY));
                        }
                        else
                        {
                            Launcher.OpenAsync(new Uri(TTHttpURL.companyFAQ));
                        }
                        break;
                    }
                case MorePageEnum.Penalty:
                    if (!Navigation.NavigationStack.Any(x => x is PenaltyPage))
                    {
                        Navigation.PushAsync(new PenaltyPage());
                    }
                    break;
                case MorePageEnum.ContactParkingOffice:
                    if (!Navigation.NavigationStack.Any(x => x is ContactParkingOfficePage))
                    {
                        Navigation.PushAsync(new ContactParkingOfficePage());
                    }
                    break;
            }
        }

        void SetupName()
        {
            // Takes the first character of each stored name, and a missing name adds nothing. For
            // example, "Ana" and "Lee" give "AL", and only "Ana" gives "A".
            string firstInitial = string.IsNullOrEmpty(General.SettingInfo.FirstName) ? "" : General.SettingInfo.FirstName.Substring(0, 1);
            string lastInitial = string.IsNullOrEmpty(General.SettingInfo.LastName) ? "" : General.SettingInfo.LastName.Substring(0, 1);
            lblAlias.Text = firstInitial + lastInitial;
            lblUsername.Text = General.SettingInfo.UserFullName;
            // The stored user name is shown as the phone number with a "+" prefix.
            lblPhoneNum.Text = "+" + General.SettingInfo.UserName;
        }

        void SetupProfilePhoto(string localImagePath = null)
        {
            // With no path given, the stored photo filename is looked up in local storage. The ??
            // only replaces null, so an empty path passed in still goes to the branches below.
            localImagePath = localImagePath ?? CommonService.systemInfo.GetFileLocation(General.SettingInfo.ProfilePhoto, "", false, Constant.Constants.PROFILE_IMG);

            if (!string.IsNullOrEmpty(localImagePath))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ProfileImg.Source = ImageSource.FromFile(localImagePath);
                    lblAlias.IsVisible = false;
                    ProfileImg.IsVisible = true;
                });
            }
            else
            {
                // There is no local file but a filename is known, so the image is downloaded in
                // the background when online. If the download returns no path, or the app is
                // offline, the visibility is left as it is.
                if (!string.IsNullOrEmpty(General.SettingInfo.ProfilePhoto))
                {
                    if (!App.IsOfflineMode)
                    {
                        Task.Run(async () =>
                        {
                            string filePath = await CommonService.DownloadProfileImage(General.SettingInfo.ProfilePhoto);

                            if (!string.IsNullOrEmpty(filePath))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ProfileImg.Source = ImageSource.FromFile(filePath);
                                    lblAlias.IsVisible = false;
                                    ProfileImg.IsVisible = true;
                                });
                            }
                        });
                    }
                }
                else
                {
                    // No photo is recorded, so the initials take the photo's place.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProfileImg.IsVisible = false;
                        lblAlias.IsVisible = true;
                    });
                }
            }
        }

        void Settings_Tapped(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one pushes SettingPage only when this page is alone
            // on the stack, so it does nothing once any page sits below it.
            if (Navigation.NavigationStack.Count <= 1)
            {
                Navigation.PushAsync(new SettingPage());
            }
        }

        private async void BtnViewProfile_Clicked(object sender, EventArgs e)
        {
            if (!App.IsOfflineMode)
            {
                // Follows the same offline and duplicate-page rules as StackUserInfo_Tapped, so
                // both entry points behave the same.
                if (!Navigation.NavigationStack.Any(x => x is ProfilePage))
                {
                    await Navigation.PushAsync(new ProfilePage());
                }
            }
        }
    }
}
