using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.SystemService;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class SettingPage : ContentPage
    {
        /// <summary>
        /// Platform service resolved once for this page through the Xamarin.Forms
        /// DependencyService. aboutUs reads the platform name, OS version, app version and version
        /// code from it.
        /// </summary>
        ISystemInfo SystemInfo = DependencyService.Get<ISystemInfo>();
        /// <summary>
        /// Timestamp text handed to the date formatter. setupText refreshes it from
        /// SettingInfo.currentDateTime on every call, so the date preview shows the current moment
        /// in the chosen format.
        /// </summary>
        string today = EvmeZa.General.SettingInfo.currentDateTime.ToString();

        /// <summary>
        /// Used by the contact-email handler to fetch the list of company sites that offer support.
        /// </summary>
        public ContactParkingOfficeService service = new ContactParkingOfficeService();

        /// <summary>
        /// Stops LogOutTapped from opening a second confirmation dialog. It is set when the dialog
        /// opens and cleared by the "no" button or by the dialog's close handler.
        /// </summary>
        private bool isLogoutPopped = false;

        public SettingPage()
        {
            // InitializeComponent must run first so the XAML-named controls used below exist.
            InitializeComponent();
            // Prepares the loader overlay that the handlers later switch on and off through
            // GridMain.IsLoading.
            GridMain.InitLoader();
            // Control setup comes before setupText, which fills the picker labels and builds the
            // about section.
            SetupControl();
            setupText();

            // The banner is only switched on here; hiding it is left to WifiBtn_Clicked.
            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //If user bounce back to this page again, make sure it is latest offline mode status
            if (App.IsOfflineMode)
            {
                // As in the constructor, this only shows the banner and never hides it.
                GridOfflineMode.IsVisible = true;
            }
        }

        private void SetupControl()
        {
            // The handler is detached before IsToggled is set from the stored value, so
            // initialising the switch doesn't fire NotificationHandle_Toggled and push an
            // unchanged setting. It is reattached right after.
            toggleNotification.Toggled -= NotificationHandle_Toggled;
            toggleNotification.IsToggled = SettingInfo.IsNotificationOn;
            // On Android the thumb takes the header colour only while the switch is on; iOS keeps
            // the default thumb.
            toggleNotification.ThumbColor = CommonService.IsAndroid && toggleNotification.IsToggled ? ColorExt.HeaderStartColor : Color.Default;
            toggleNotification.Toggled += NotificationHandle_Toggled;
            toggleNotification.OnColor = CommonService.IsAndroid ? ColorExt.ButtonBG_White : ColorExt.HeaderEndColor;

            if (CommonService.IsIOS)
            {
                // The major version is the text before the first dot. For example, "13.4.1" gives
                // 13, which meets the threshold and adds 20 units of bottom padding to SVSetting.
                string[] getOS = CommonService.systemInfo.GetOSVersion().Split('.');
                if (Convert.ToInt32(getOS[0]) >= 13)
                {
                    SVSetting.Padding = new Thickness(0, 0, 0, 20);
                }
            }

            //Temp hide Security
            LblSecurity.IsVisible = false;
            // Label, row and divider are hidden together so no empty row or stray divider remains.
            RowSecurity.IsVisible = false;
            RowSecurityDivider.IsVisible = false;
        }

        //===========================
        //      About Event
        //=========================== 
        async void companyEmailTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // The loader covers the page while the sites list is fetched.
            GridMain.IsLoading = true;
            var sites = await service.GetCompanySitesSupportList();

            // With a null or empty site list, the user gets an email composer instead of the
            // support page.
            if (sites == null || sites.Count == 0)
            {
                GridMain.IsLoading = false;

                var mailNoSite = new Utils.MailUtils("Contact Us: Example Office", "", null);
                await mailNoSite.OnSendEmail();
                return;
            }

            GridMain.IsLoading = false;

            //User might tap multiple time
            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingOfficeSupportPage)))
            {
                await Navigation.PushAsync(new ParkingOfficeSupportPage("", sites, ""));
            }
        }

        void companyWebsiteTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Opens the configured URL with the system's default handler. The returned task isn't
            // awaited, so the handler returns immediately.
            Launcher.OpenAsync(new Uri(TTHttpURL.companyWebsite));
        }

        void companySecurityTapGestureRecognizerTapped(object sender, EventArgs args)
        {

        }

        void companyTermUseTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Same fire-and-forget launch as the website link.
            Launcher.OpenAsync(new Uri(TTHttpURL.companyTermUse));
        }

        void companyPrivacyPolicyTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Same fire-and-forget launch as the website link.
            Launcher.OpenAsync(new Uri(TTHttpURL.companyPrivacyPolicy));
        }

        //=========================== 
        //      Setting Event
        //=========================== 
        async void NotificationHandle_Toggled(object sender, ToggledEventArgs e)
        {
            // The thumb colour repeats the SetupControl rule so it stays consistent after each
            // toggle.
            if (CommonService.IsAndroid)
            {
                toggleNotification.ThumbColor = e.Value ? ColorExt.HeaderStartColor : Color.Default;
            }

            GridMain.IsLoading = true;
            // The value is taken from the switch, saved locally first, then pushed to the server
            // while the loader is shown.
            EvmeZa.General.SettingInfo.IsNotificationOn = toggleNotification.IsToggled;
            EvmeZa.General.SettingInfo.StoreCurrentSetting();

            await CommonService.PushUserSetting();

            GridMain.IsLoading = false;
        }

        async void TimeTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // The localized title tells the popup which setting to edit. The popup writes the
            // choice into SettingInfo.TimeFormat itself, which is why the value captured before
            // opening is needed for comparison.
            var settingPagePopup = new UI.Popup.SettingPagePopup(ResourceLoader.Instance.GetString("timeformat"));
            // Snapshot compared when the popup closes. If the format was 0 and is still 0, nothing
            // is pushed and no text is rebuilt.
            int currentTimeFormat = SettingInfo.TimeFormat;
            // Subscribed before the popup is pushed, so the handler runs whenever the popup
            // disappears, whether or not a choice was made.
            settingPagePopup.Disappearing += async (object s, EventArgs ev) =>
            {
                //If not changed do nothing
                if (SettingInfo.TimeFormat.Equals(currentTimeFormat))
                {
                    return;
                }

                //If have changed then pick up user new setting value
                GridMain.IsLoading = true;
                await CommonService.PushUserSetting();
                setupText();
                GridMain.IsLoading = false;
            };

            // The false argument pushes the popup without animation.
            await PopupNavigation.Instance.PushAsync(settingPagePopup, false);
        }

        async void DateTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Same flow as the time format handler, applied to SettingInfo.DateFormat.
            var settingPagePopup = new UI.Popup.SettingPagePopup(ResourceLoader.Instance.GetString("dateformat"));
            int currentDateFormat = SettingInfo.DateFormat;
            settingPagePopup.Disappearing += async (object s, EventArgs ev) =>
            {
                //If not changed do nothing
                if (SettingInfo.DateFormat.Equals(currentDateFormat))
                {
                    return;
                }

                //If have changed then pick up user new setting value
                GridMain.IsLoading = true;
                await CommonService.PushUserSetting();
                setupText();
                GridMain.IsLoading = false;
            };

            await PopupNavigation.Instance.PushAsync(settingPagePopup, false);
        }

        async void LanguageTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            var settingPagePopup = new UI.Popup.SettingPagePopup(ResourceLoader.Instance.GetString("language"));
            // Compared case-insensitively when the popup closes, so a change from "EN" to "en"
            // counts as unchanged and nothing is pushed.
            string currentLanguage = SettingInfo.Language;
            settingPagePopup.Disappearing += async (object s, EventArgs ev) =>
            {
                //If not changed do nothing
                if (string.Equals(SettingInfo.Language, currentLanguage, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }

                GridMain.IsLoading = true;
                // The new language is applied locally before the settings are pushed to the
                // server.
                LanguageHelper.UpdateLanguage();

                var settingUpdated = await CommonService.PushUserSetting();

                //Wait until language list fully downloaded
                await Task.Delay(500);

                //Update Tabbedpage title only for eInvoice module
                var moduleID = $"{SettingInfo.UserName[0]}{SettingInfo.UserName[1]}";
                // The module id is the first two characters of SettingInfo.UserName. A user name
                // starting with "60" skips the tab title refresh; any other prefix refreshes it.
                if (moduleID != "60")
                {
                    if (CommonService.IsAndroid)
                    {
                        // Android and iOS each keep their own tabbed page on App, so the one
                        // matching the platform is refreshed.
                        App.Instance.androidTabbedPage.UpdateEInoviceModuleTitle();
                    }
                    else
                    {
                        App.Instance.iOSTabbedPage.UpdateEInoviceModuleTitle();
                    }
                }

                // Rebuilds the picker texts and the about section in the new language.
                setupText();
                GridMain.IsLoading = false;
            };

            await PopupNavigation.Instance.PushAsync(settingPagePopup, false);
        }

        void LogOutTapped(object sender, EventArgs args)
        {
            if (isLogoutPopped)
                return;
            isLogoutPopped = true;

            // The checkbox lets the user choose between wiping saved contact and password and a
            // plain sign-out.
            var alert = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("logout"), ResourceLoader.Instance.GetString("logout_msg"), true, true, TTAlertType.Question);
            alert.AddCheckBox(ResourceLoader.Instance.GetString("remove_saved_contact_and_password"));

            alert.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("yes"), TTAlertButtonType.Default, async () =>
            {
                // The dialog is dismissed before cleanup so it isn't left on screen during the
                // server call.
                alert.Dismiss();

                //Clear setting info only if user check remove saved contact and password checkbox
                if (alert.IsChecked)
                {
                    // Full wipe: both the current setting and the user settings stored in
                    // properties are cleared.
                    SettingInfo.ClearCurrentSetting();
                    SettingInfo.ClearUserSettingsInProperty();
                }
                else
                {
                    //Setting about IsLoggedIn this no need to clear if user check remember me
                    SettingInfo.IsLoggedIn = false;
                    // Only the logged-in flag is cleared and persisted; everything else stays
                    // saved for the next sign-in.
                    SettingInfo.StoreCurrentSetting();
                }

                //Stop location services
                TTLocationService parkingLotHelper = TTLocationService.Instance;
                // Location updates stop before the session data is cleared.
                parkingLotHelper.StopLocationUpdate();

                //Clear data setting
                TransactionHelper.Instance.Reset();
                // Transaction requests, local in/out details, parking lot data and the season pass
                // and bill models are all reset, so no session data stays in memory.
                TransactionHelper.Instance.InOutRequests.Clear();
                TransactionHelper.Instance.ClearLocalInOutDetail();
                TTParkingLotHelper.Instance.ClearParkingLotData();
                Model.SeasonPassModel.Instance.Reset();
                Model.ParkingBillModel.Instance.Reset();

                //Call web service here to remove devices token 
                GridMain.IsLoading = true;
                // The server logout is awaited under the loader before the root page changes.
                await TTAuthentication.Instance.LogoutUser();
                GridMain.IsLoading = false;

                // Switches the app to the welcome navigation page once logout has completed.
                App.Instance.SetWelcomeNavigationPage();

                // The widget is refreshed last, after all session state has been cleared.
                CommonService.systemInfo.UpdateUnlockWidget();
            }));
            // "No" clears the guard so the logout row works again.
            alert.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () => { isLogoutPopped = false; alert.Dismiss(); }));

            alert.CloseHandler = () =>
            {
                // Also clears the guard when the dialog closes some other way; otherwise later
                // logout taps would return early.
                isLogoutPopped = false;
            };
            alert.Show(false);
        }



        private void setupText()
        {
            today = EvmeZa.General.SettingInfo.currentDateTime.ToString();
            // Each picker label shows a sample. The date label is the current moment rendered in
            // the chosen date format; the time label uses the time format string; the language
            // label shows the language's name.
            pickerDateFormat.Text = EvmeZa.General.TTDateTime.getFullDate(today, false);
            pickerTimeFormat.Text = EvmeZa.General.TTDateTime.getTimeFormatStr();
            pickerLanguage.Text = SettingInfo.Language.getLanguageName();

            // The about section is rebuilt on every call so its localized labels follow language
            // changes.
            aboutUs();
        }

        public void aboutUs()
        {
            // Three auto-height rows hold the mobile id, the OS version, and the app version with
            // its update status. The columns are text, a fixed 20-unit icon column, a star filler,
            // and an auto column for the update button.
            Grid grid = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 5,
                RowDefinitions = {
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto },
                                new RowDefinition { Height = GridLength.Auto }
                            },

                ColumnDefinitions = {
                                new ColumnDefinition { Width = GridLength.Auto },
                                new ColumnDefinition { Width = new GridLength(20) },
                                new ColumnDefinition { Width = GridLength.Star },
                                new ColumnDefinition { Width = GridLength.Auto }
                            }
            };

            Label lblModuleID = new Label()
            {
                Text = ResourceLoader.Instance.GetString("mobile_id") + " " + SettingInfo.MobileID,
                Style = (Style)Application.Current.Resources["lblNormalLabel"],
                HorizontalOptions = LayoutOptions.Start,
                TextColor = ColorExt.titleTextColor
            };

            Label lblOSVersion = new Label()
            {
                Text = SystemInfo.GetPlatForm() + " " + ResourceLoader.Instance.GetString("version") + " " + SystemInfo.GetOSVersion(),
                Style = (Style)Application.Current.Resources["lblNormalLabel"],
                HorizontalOptions = LayoutOptions.Start,
                TextColor = ColorExt.titleTextColor
            };

            // Only Android appends the build code. For example, version 2.1 with code 45 reads as
            // the localized prefix plus " v2.1 (45)".
            var getVersionCode = CommonService.IsAndroid ? " (" + SystemInfo.VersionCode + ")" : "";
            // A capital V marks a TestFlight build.
            var testFlight = SettingInfo.IsTestFlight ? " V" : " v";

            CustomLabel lblAppVersion = new CustomLabel()
            {
                Text = ResourceLoader.Instance.GetString("appversion") + testFlight + SystemInfo.Version + getVersionCode,
                Style = (Style)Application.Current.Resources["lblNormalLabel"],
                HorizontalOptions = LayoutOptions.Start,
                TextColor = ColorExt.titleTextColor,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Start,
                IncludeFontPadding = false,
            };

            // Rows 0 and 1 span all four columns (left 0, right 4). The app version label takes
            // only column 0 of row 2.
            grid.Children.Add(lblModuleID, 0, 4, 0, 1);
            grid.Children.Add(lblOSVersion, 0, 4, 1, 2);
            grid.Children.Add(lblAppVersion, 0, 2);

            Image IconCheck = new Image() { Margin = new Thickness(0, 1, 0, 0), VerticalOptions = LayoutOptions.Start };
            // Shows the alert icon when an optional update exists, and the success icon otherwise.
            IconCheck.Source = SettingInfo.haveOptionalUpdate ? ImageExt.Icon_Alert : ImageExt.Icon_Success;
            IconCheck.HeightRequest = 18;
            IconCheck.WidthRequest = 18;

            // The icon sits in the fixed 20-unit column of row 2, next to the version label.
            grid.Children.Add(IconCheck, 1, 2, 2, 3);

            // The update button exists only when an optional update is flagged. Tapping it asks
            // the platform service to update the app.
            if (SettingInfo.haveOptionalUpdate)
            {
                CustomLabel UpdateBtn = new CustomLabel
                {
                    Style = (Style)Application.Current.Resources["lblNormalLabel"],
                    Text = ResourceLoader.Instance.GetString("updateAvailable"),
                    BorderColor = ColorExt.setting_appUpdate_orange,
                    TextColor = ColorExt.setting_appUpdate_orange,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    CornerRadius = 5,
                    IsPadding = new Thickness(5),
                    FontSize = 13
                };
                var UpdateBtnTap = new TapGestureRecognizer();
                UpdateBtnTap.Tapped += (s, e) =>
                {
                    DependencyService.Get<ISystemInfo>().UpdateApp();
                };
                UpdateBtn.GestureRecognizers.Add(UpdateBtnTap);

                // Placed in the auto column of row 2 and aligned to the end.
                grid.Children.Add(UpdateBtn, 3, 2);
            }

            // Clearing first keeps a single grid in layAboutUs however often the section is
            // rebuilt. The swap runs on the main thread because setupText is also called from the
            // popup handlers.
            Device.BeginInvokeOnMainThread(() =>
            {
                layAboutUs.Children.Clear();
                layAboutUs.Children.Add(grid);
            });
        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only when a page lies underneath; the PopAsync task is discarded.
            if (Navigation.NavigationStack.Count > 1)
            {
                _ = Navigation.PopAsync();
            }
        }

        private void WifiBtn_Clicked(object sender, EventArgs e)
        {
            // Hides the banner only when the connectivity check succeeds. App.IsOfflineMode itself
            // is not changed here.
            bool isConnect = CommonService.CheckConnectivity();
            if (isConnect)
            {
                GridOfflineMode.IsVisible = false;
            }
        }

    }
}
