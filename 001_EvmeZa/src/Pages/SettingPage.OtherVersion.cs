/*
 * Drives a Xamarin.Forms settings screen for notifications, time format, date format, language,
 * logout and company links. Tapping a row opens a popup of options, and each option's callback
 * either sends the choice to UserService on a background task or, for language, rebuilds the page.
 * Server results come back to the UI through Device.BeginInvokeOnMainThread and are also written
 * to app settings. The notification switch is tied to AppSetting.NotificationKey, and
 * CheckTimerOnOff must detach the Toggled handler while it sets the switch so the handler does not
 * run. OnAppearing refreshes every localized label and the optional debugger subscription each
 * time the page is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using EvmeZa.SystemService;
using static EvmeZa.SystemService.LogHelper;
using static EvmeZa.SystemService.UserService;
using EvmeZa.SystemData;
using System.Linq;

namespace EvmeZa.Pages
{
    public partial class SettingPage : ContentPage
    {

        /// <summary>
        /// When true, a denied permission request on a non-Android device only turns the switch
        /// off: the settings alert, the event tracking and DeleteRegisterDevice are skipped.
        /// </summary>
        public bool openFromNotification { get; set; } = false;

        public SettingPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it needs toggleNotification from the XAML,
            // and it is also what first attaches NotificationHandle_Toggled to the switch.
            CheckTimerOnOff();
        }

        /// <summary>
        /// Timers the tapped.
        /// </summary>
        void TimeTapGestureRecognizerTapped(object sender, System.EventArgs e)
        {
            // The time-format popup opens only when IsProcessingTapGesture returns false for this
            // control, so a second tap on the row does nothing while that call reports it busy.
            if( !IsProcessingTapGesture(pickerTimeFormat) )
            {
                ShowAlertTimeFormat();
            }
        }
        void DateTapGestureRecognizerTapped(object sender, System.EventArgs e)
        {
            if (!IsProcessingTapGesture(pickerDateFormat))
            {
                ShowAlertDateFormat();
            }
        }

        void LanguageTapGestureRecognizerTapped(object sender, System.EventArgs e)
        {
            if (!IsProcessingTapGesture(pickerLanguage))
            {
                ShowAlertLanguage();
            }
        }


        /// <summary>
        /// When GetSecurityTime is false, the user's flip is undone by resetting the switch from
        /// the stored NotificationKey, and a general error message is shown with a duration
        /// argument of 2.
        /// </summary>
        async void NotificationHandle_Toggled(object sender, ToggledEventArgs e)
        {
            if(!GetSecurityTime)
            {
                CheckTimerOnOff();
                await Global.HideAfterSecondAsync(LocalizationResourceManager.Current["generalerr"],2);
                return;
            }

            bool toggleOn = e.Value;

            // Turning the switch on first asks the platform for notification permission. Only a
            // granted request stores both flags and registers for remote notifications.
            if (toggleOn)
            {
				var PlaySoundResult = await DependencyService.Get<EvmeZa.Interface.IPushNotification>().RequestPermissions();
				if (PlaySoundResult)
				{
					AppSetting.PlaySoundSetting = true;
					AppSetting.NotificationKey = true;
                    Global.SetEventTracking(AppEventCategory.Setting, AppEventAction.Setting_EnableNoti,label: "EnableNotification");
					RequestRemoteNotificationPermission();
				}
				else
				{
					// A denial on Android changes nothing, so the switch stays on and
					// NotificationKey keeps its old value. On other platforms the switch is turned
					// off while this handler is still attached, and the resulting Toggled event
					// with false runs the off branch below.
					if (!Xamarin.Essentials.DeviceInfo.Platform.Equals(Xamarin.Essentials.DevicePlatform.Android))
					{
						toggleNotification.IsToggled = false;
						AppSetting.NotificationKey = false;

                        if(!openFromNotification)
                        {
                            Global.ShowAlert(LocalizationResourceManager.Current["app_name"],
                            LocalizationResourceManager.Current["msg_notification"], LocalizationResourceManager.Current["btn_setting"],
                            () =>
                            {
                                DependencyService.Get<EvmeZa.Interface.IPushNotification>().MoveToSetting();
                            }, LocalizationResourceManager.Current["btn_cancel"]);
                            Global.SetEventTracking(AppEventCategory.Setting, AppEventAction.Setting_EnableNoti,label: "EnableNotification");
                            DeleteRegisterDevice();
                        }

                    }
				}
			}
			else
			{
				// The off branch stores 0 for the notification, sound and NFC sound flags and an
				// empty push notification value, then removes the device registration.
				AddOrUpdateAppSetting(AppSettingKey.NotificationKey, 0);
				AddOrUpdateAppSetting(AppSettingKey.PlaySoundSetting, 0);
				AddOrUpdateAppSetting(AppSettingKey.PushNotification, "");
                AddOrUpdateAppSetting(AppSettingKey.PlayNFCSound, 0);

                Global.SetEventTracking(AppEventCategory.Setting, AppEventAction.Setting_DisableNoti,label: "DisableNotification");
				DeleteRegisterDevice();
			}
        }

		public void DependencyAction(Interface.DependencyActionResult e)
        {
		}

		void GetSettingSuccess(object sender, UserServiceSetting settingObj)
        {
        }

		/// <summary>
		/// Error callback for UserService.GetSettingsession, used by both OnAppearing and the retry
		/// button.
		/// </summary>
		public void GetSettingError(string message, string tryagainmsg)
        {
            GetError(message, tryagainmsg);
            ToggleVisibleGrid(GridOfflineMode, MainGrid);
        }

        /// <summary>
        /// Shows the error as a toast and switches to the offline grid. Unless tryagainmsg equals
        /// "ShowTransmitDialog", it also sends a try-again message to the first modal page. That
        /// page must be an UpdatePasswordDialog; otherwise the "as" cast gives null and no message
        /// is sent.
        /// </summary>
        void GetError(string message, string tryagainmsg)
        {
            Toast.ShowErr(message);
            ToggleVisibleGrid(GridOfflineMode, MainGrid);
            if (tryagainmsg != "ShowTransmitDialog")
            {
                UpdatePasswordDialog dialog = Application.Current.MainPage.Navigation.ModalStack.FirstOrDefault() as UpdatePasswordDialog;
                if (dialog != null)
                {
                    MessagingCenter.Send(dialog, Constant.MessagingCenterName.AlertDialogMessageCenterTryAgain);
                }
            }
        }

        void WifiBtn_Clicked(object sender, System.EventArgs e)
        {
            // The retry button requests the settings again and calls ToggleVisibleGrid with the
            // two grids in the opposite order to the error path.
            UserService.GetSettingsession(GetSettingSuccess, GetSettingError);
            ToggleVisibleGrid(MainGrid, GridOfflineMode);
        }

        void LogOutTapped(object sender, System.EventArgs e)
        {
            // The session is deleted first. MainPage is then replaced with a new LoginPage in
            // either branch, which drops the current navigation stack.
            UserService.DeleteUserSession();
            if(Application.Current.MainPage.Navigation.NavigationStack.Count == 1)
            {
                Application.Current.MainPage = new LoginPage();
            }
            else
            {
                Application.Current.MainPage = new LoginPage();
            }
        }

        void companyEmailTapGestureRecognizerTapped(System.Object sender, System.EventArgs e)
        {
            if( !IsProcessingTapGesture(layCompanyEmail) )
            {
                try
                {
                    // Builds a mailto URI from the first child of layCompanyEmail, which must be a
                    // Label. A failed cast or a malformed URI is caught and logged instead of
                    // reaching the UI.
                    Device.OpenUri(new Uri("mailto:" + ((Label)layCompanyEmail.Children[0]).Text));
                }
                catch(Exception ex)
                {
                    LogHelper.WriteLineWithTimeStamp("Exception: " + ex.ToString() + " Message: " + LogHelper.GetMessageFromException(ex) + " Track: " + ex.StackTrace,
                        TraceLevel.Error);
                }
            }
        }

        void companyWebsiteTapGestureRecognizerTapped(System.Object sender, System.EventArgs e)
        {
            if( !IsProcessingTapGesture(layCompanyWebsite) )
            {
                try
                {
                    string url = ((Label)layCompanyWebsite.Children[0]).Text;
                    if(!url.Contains("http") && !url.Contains("https"))
                    {
                        url = "http://" + ((Label)layCompanyWebsite.Children[0]).Text;
                    }
                    Device.OpenUri(new Uri(url));
                }
                catch(Exception ex)
                {
                    LogHelper.WriteLineWithTimeStamp("Exception: " + ex.ToString() + " Message: " + LogHelper.GetMessageFromException(ex) + " Track: " + ex.StackTrace,
                        TraceLevel.Error);
                }
            }
        }

        void companyPrivacyPolicyTapGestureRecognizerTapped(System.Object sender, System.EventArgs e)
        {
            if(!IsProcessingTapGesture(layCompanyPrivacyPolicy))
            {
                Global.SetEventTracking(AppEventCategory.Setting, AppEventAction.Setting_PrivacyPolicy, label: "PrivacyPolicy");
                // The first child of layCompanyPrivacyPolicy must be a Label; it is passed to
                // MoveToWebViewer.
                MoveToWebViewer((Label)layCompanyPrivacyPolicy.Children[0]);
            }
        }

        /// <summary>
        /// Checks the timer on off.
        /// </summary>
        private void CheckTimerOnOff()
        {
            // The handler is detached before IsToggled is set because setting it raises Toggled.
            // Otherwise syncing the switch from storage would run the permission or deregistration
            // logic again. If NotificationKey is neither false nor true, nothing is changed.
            if(AppSetting.NotificationKey == false)
            {
                toggleNotification.Toggled -= NotificationHandle_Toggled;
                toggleNotification.IsToggled = false;
                toggleNotification.Toggled += NotificationHandle_Toggled;
            }
            else if(AppSetting.NotificationKey == true)
            {
                toggleNotification.Toggled -= NotificationHandle_Toggled;
                toggleNotification.IsToggled = true;
                toggleNotification.Toggled += NotificationHandle_Toggled;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Int32.Parse throws if ThemesColor is not a number. The settings request is made only
            // when the stored value equals LightMode.
            if(Int32.Parse(AppSetting.ThemesColor) == (int)EvmeZa.Constant.themescolorEnum.LightMode)           
                UserService.GetSettingsession(GetSettingSuccess, GetSettingError); //Not Available in Dark Mode

            UpdateLocalization();

            // Only the exact strings "False" and "false" turn the debugger off. Any other
            // DebugMode value, including null, falls through to the else branch.
            if (AppSetting.DebugMode == "False" || AppSetting.DebugMode == "false")
            {
                MessagingCenter.Unsubscribe<ContentView>(ContentView, Constant.MessagingCenterName.DebuggerSelectedMessage);
                Global.IsDebugger = false;
            }
            else
            {
                if (Global.IsDebugger)
                {
                    // Unsubscribing before subscribing keeps a single handler on the element named
                    // ContentView. Otherwise a new handler would be added each time the page
                    // appears.
                    MessagingCenter.Unsubscribe<ContentView>(ContentView, Constant.MessagingCenterName.DebuggerSelectedMessage);
                    MessagingCenter.Subscribe<ContentView>(ContentView, Constant.MessagingCenterName.DebuggerSelectedMessage,
                    (sender) =>
                    {
                        SetAPIUrl(ContentView);
                });
                }
            }
        }

        void UpdateLocalization()
        {
            BtnLogout.Text = LocalizationResourceManager.Current["logout"];
            lblAbout.Text = LocalizationResourceManager.Current["about"];
            lblCompanyPolicy.Text = LocalizationResourceManager.Current["company_policy"];
            lblCompanyWebsite.Text = LocalizationResourceManager.Current["company_website"];
            lblCompanyEmail.Text = LocalizationResourceManager.Current["company_email"];
            lblCompanyTermUse.Text = LocalizationResourceManager.Current["company_terms_of_use"];
            lblCompanyPrivacyPolicy.Text = LocalizationResourceManager.Current["privacy_policy"];
            LblSecurity.Text = LocalizationResourceManager.Current["security"];
            LblNotification.Text = LocalizationResourceManager.Current["notification"];
            LblTimeFormat.Text = LocalizationResourceManager.Current["timeformat"];
            LblDateFormat.Text = LocalizationResourceManager.Current["dateformat"];
            LblLanguage.Text = LocalizationResourceManager.Current["language"];
            WifiBtn.Text = LocalizationResourceManager.Current["tryagain"];

            // Also writes the language back to settings, so an unknown or missing stored language
            // is saved as English here.
            setLanguageText(AppSetting.Language);
        }

        /// <summary>
        /// Shows the alert time format.
        /// </summary>
        async void ShowAlertTimeFormat()
        {

            // A locked session ends the method silently. A failed GetSecurityTime check shows the
            // general error instead of the popup.
            if (Global.CheckLocked(AppSetting.UserSessionID, AppSetting.CompanyID))
                return;

            if (!GetSecurityTime)
            {
                await Global.HideAfterSecondAsync(LocalizationResourceManager.Current["generalerr"], 2);
                return;
            }

            List<CustomAlertOption> listdialog = new List<CustomAlertOption>();
            listdialog.Add(new CustomAlertOption(LocalizationResourceManager.Current["twelvehour"], Twelvehour));
            // Each option pairs already localized text with the callback that runs when it is
            // picked, so isLocalization is false. PushPopupAsync is not awaited, and the method
            // returns as soon as the popup is pushed.
            listdialog.Add(new CustomAlertOption(LocalizationResourceManager.Current["twentyfourhour"], Twentyfourhour));

            Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertDialog(
                $"{LocalizationResourceManager.Current["select_timeformat"]}",
                listdialog,
                CancelAlert,
                string.Empty,
                isLocalization: false
           ));
        }

        async void ShowAlertDateFormat()
        {


            if (Global.CheckLocked(AppSetting.UserSessionID, AppSetting.CompanyID))
                return;

            if (!GetSecurityTime)
            {
                await Global.HideAfterSecondAsync(LocalizationResourceManager.Current["generalerr"], 2);
                return;
            }

            List<CustomAlertOption> listdialog = new List<CustomAlertOption>();
            // The date options show the format constants themselves rather than localized text.
            listdialog.Add(new CustomAlertOption(AppDateFormat.DateFormatDDMMM, DDmm));
            listdialog.Add(new CustomAlertOption(AppDateFormat.DateFormatMMDDYY, mmdd));

            Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertDialog(
                $"{LocalizationResourceManager.Current["select_dateformat"]}",
                listdialog,
                CancelAlert,
                string.Empty,
                isLocalization: false
            ));
        }

        /// <summary>
        /// Shows the alert language.
        /// </summary>
        async void ShowAlertLanguage()
        {
            if (Global.CheckLocked(AppSetting.UserSessionID, AppSetting.CompanyID))
                return;

            if (!GetSecurityTime)
            {
                await Global.HideAfterSecondAsync(LocalizationResourceManager.Current["generalerr"], 2);
                return;
            }

            // Only four languages are offered here, although setLanguageText can also display
            // French, Italian and German.
            List<CustomAlertOption> listdialog = new List<CustomAlertOption>();
            listdialog.Add(new CustomAlertOption( LocalizationResourceManager.Current["languageen"],English));
            listdialog.Add(new CustomAlertOption(LocalizationResourceManager.Current["languagejp"], japanese));
            listdialog.Add(new CustomAlertOption(LocalizationResourceManager.Current["languagecn"], chinese));
            listdialog.Add(new CustomAlertOption(LocalizationResourceManager.Current["languagemy"], malay));

            Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertDialog(
                $"{LocalizationResourceManager.Current["select_language"]}",
                listdialog,
                CancelAlert,
                string.Empty,
                isLocalization: false
            ));
        }

        /// <summary>
        /// Twelvehours this instance.
        /// </summary>
        private void Twelvehour()
        {
            // The handle from Threads is handed to Forget together with the background task, which
            // sends "15" as the time format to the server. The label and the stored setting change
            // only when the response status is exactly "success"; otherwise the server message is
            // shown as a toast on the main thread.
            var t = pickerTimeFormat.Threads();
            Task.Run(async () =>
            {
                var userTimeFormatResponse = await UserService.PutUserDetail("15", null);
                if (userTimeFormatResponse.status == "success")
                {
                    Device.BeginInvokeOnMainThread(() => setTimeFormatText(AppTimeFormat.TimeFormatTwelveHour));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => Toast.ShowErr(userTimeFormatResponse.message));
                }
            }).Forget(t);
        }

        /// <summary>
        /// Twentyfourhours this instance.
        /// </summary>
        private void Twentyfourhour()
        {
            var t = pickerTimeFormat.Threads();
            Task.Run(async () =>
            {
                // Time-format updates fill only the first argument of PutUserDetail, and
                // date-format updates fill only the second.
                var userTimeFormatResponse = await UserService.PutUserDetail("14", null);
                if (userTimeFormatResponse.status == "success")
                {
                    Device.BeginInvokeOnMainThread(() => setTimeFormatText(AppTimeFormat.TimeFormatTwentyFourHour));
                    // The stored setting is written here on the background task as well as inside
                    // setTimeFormatText on the main thread.
                    AddOrUpdateAppSetting(AppSettingKey.TimeFormat, AppTimeFormat.TimeFormatTwentyFourHour);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => Toast.ShowErr(userTimeFormatResponse.message));
                }
            }).Forget(t);
        }

        private void DDmm()
        {
            var t = pickerDateFormat.Threads();
            Task.Run(async () =>
            {
                // On success, the option's DateFormatEnum value goes to the server and the
                // DateFormatDDMMM string is shown and stored locally.
                var userDateFormatResponse = await UserService.PutUserDetail(null, (int)DateFormatEnum.AppDateFormatDDMMYY);
                if (userDateFormatResponse.status == "success")
                {
                    Device.BeginInvokeOnMainThread(() => setDateFormatText(AppDateFormat.DateFormatDDMMM));
                    AddOrUpdateAppSetting(AppSettingKey.DateFormat, AppDateFormat.DateFormatDDMMM);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => Toast.ShowErr(userDateFormatResponse.message));
                }
            }).Forget(t);
        }

        private void mmdd()
        {
            var t = pickerDateFormat.Threads();
            Task.Run(async () =>
            {
                var userDateFormatResponse = await UserService.PutUserDetail(null, (int)DateFormatEnum.AppDateFormatMMDDYYYY);
                if (userDateFormatResponse.status == "success")
                {
                    Device.BeginInvokeOnMainThread(() => setDateFormatText(AppDateFormat.DateFormatMMDDYY));
                    AddOrUpdateAppSetting(AppSettingKey.DateFormat, AppDateFormat.DateFormatMMDDYY);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => Toast.ShowErr(userDateFormatResponse.message));
                }
            }).Forget(t);
        }

        /// <summary>
        /// Englishes this instance.
        /// </summary>
        private void English()
        {
            // The language callbacks differ only in the AppLanguage constant they pass to
            // UpdateLanguage.
            UpdateLanguage(AppLanguage.LanguageEnglish);
        }

        private void japanese()
        {
            UpdateLanguage(AppLanguage.LanguageJapanese);
        }

        private void chinese()
        {
            UpdateLanguage(AppLanguage.LanguageChinese);
        }

        private void malay()
        {
            UpdateLanguage(AppLanguage.LanguageMalay);
        }

        /// <summary>
        /// Passed as the popup's cancel action; dismissing the popup changes nothing.
        /// </summary>
        void CancelAlert() { }


        /// <summary>
        /// Sets the time format text.
        /// </summary>
        /// <param name="type">The type.</param>
        private void setTimeFormatText(string type)
        {
            // Sets the label and stores the setting. A value matching neither constant leaves both
            // unchanged.
            switch (type)
            {
                case AppTimeFormat.TimeFormatTwelveHour:
                    pickerTimeFormat.Text = LocalizationResourceManager.Current["twelvehour"];
                    AddOrUpdateAppSetting(AppSettingKey.TimeFormat, AppTimeFormat.TimeFormatTwelveHour);
                    break;
                case AppTimeFormat.TimeFormatTwentyFourHour:
                    pickerTimeFormat.Text = LocalizationResourceManager.Current["twentyfourhour"];
                    AddOrUpdateAppSetting(AppSettingKey.TimeFormat, AppTimeFormat.TimeFormatTwentyFourHour);
                    break;
            }
        }

        /// <summary>
        /// Sets the date format text.
        /// </summary>
        /// <param name="type">The type.</param>
        private void setDateFormatText(string type)
        {
            // Only updates the label; callers store the setting themselves. Any value other than
            // DateFormatDDMMM, including null, is shown as DateFormatMMDDYY.
            switch (type)
            {
                case AppDateFormat.DateFormatDDMMM:
                    pickerDateFormat.Text = AppDateFormat.DateFormatDDMMM;
                    break;
                case AppDateFormat.DateFormatMMDDYY:
                    pickerDateFormat.Text = AppDateFormat.DateFormatMMDDYY;
                    break;
                default:
                    pickerDateFormat.Text = AppDateFormat.DateFormatMMDDYY;
                    break;
            }
        }

        /// <summary>
        /// Sets the language text.
        /// </summary>
        /// <param name="type">The type.</param>
        private void setLanguageText(string type)
        {
            // Maps the stored language code to its localized display name and saves the code
            // again. The default case normalizes any unmatched code to English in both the label
            // and the settings.
            switch (type)
            {
                case AppLanguage.LanguageEnglish:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languageen"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageEnglish);
                    break;
                case AppLanguage.LanguageJapanese:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languagejp"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageJapanese);
                    break;
                case AppLanguage.LanguageChinese:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languagecn"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageChinese);
                    break;
                case AppLanguage.LanguageFrance:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languagefn"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageFrance);
                    break;
                case AppLanguage.LanguageItalian:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languageit"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageItalian);
                    break;
                case AppLanguage.LanguageGermany:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languagede"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageGermany);
                    break;
                case AppLanguage.LanguageMalay:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languagemy"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageMalay);
                    break;
                default:
                    pickerLanguage.Text = LocalizationResourceManager.Current["languageen"];
                    AddOrUpdateAppSetting(AppSettingKey.Language, AppLanguage.LanguageEnglish);
                    break;
            }
        }


        private void UpdateLanguage(string type)
        {
            // RemoteCompanyID takes priority whenever it is non-empty. For example, an empty
            // remote ID and a company ID of "12" give 12 and the update goes ahead.
            var toGetCompanyId = string.IsNullOrEmpty(AppSetting.RemoteCompanyID) ? AppSetting.CompanyID : AppSetting.RemoteCompanyID;
            int getcompanyId;
            Int32.TryParse(toGetCompanyId, out getcompanyId);

            // A company ID that does not parse leaves getcompanyId at 0. That value, or any
            // negative one, forces a re-login with an invalid-session message and sends nothing to
            // the server.
            if (getcompanyId <= 0 || string.IsNullOrWhiteSpace(toGetCompanyId))
            {
                Global.ForceReLogin(new Models.APIException()
                {
                    ExceptionMessage = LocalizationResourceManager.Current["txt_invalidsession"],
                    ExceptionStatus = System.Net.HttpStatusCode.NotFound
                });
            }
            else
            {
                var t = pickerLanguage.Threads();
                Task.Run(async () =>
                {
                    // The request carries the new language code in account.lang and the resource
                    // value found under LanguageJsonKey in user.name.
                    var content = new RequestLanguageJson
                    {
                        account = new UserAccount { lang = type },
                        user = new UserDetail { name = LocalizationResourceManager.Current[AppLanguage.LanguageJsonKey] }
                    };

                    var userLanguageResponse = await UserService.PutUserLanguage(content);
                    // A non-success response changes nothing and shows no message.
                    if (userLanguageResponse.status == "success")
                    {
                        AddOrUpdateAppSetting(AppSettingKey.Language, type);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Besides updating the label, this notifies subscribers of
                            // ChangeLanguage, disposes the page and navigates to a fresh
                            // SettingPage. Rebuilding the page lets every label and the title load
                            // in the new language.
                            setLanguageText(type);
                            MessagingCenter.Send(this, MessagingCenterName.ChangeLanguage);
                            this.PageDispose();
                            var NewPage = new SettingPage() { Title = LocalizationResourceManager.Current["setting"] };
                            PageHelper.NavigatePageAsync(NewPage, false, NavigationBarVisibility.Visible, MenuNavigationPage, ResetPage);
                        });
                    }
                }).Forget(t);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the menu page is shown instead
            // of the default back navigation.
            MoveToMenuPage();
            return true;
        }

        void Handle_NavigatedFrom(object sender, NavigatedFromEventArgs e)
        {
            //Ignore if TapGesture still processing
            //else set value of IsFormProcessing to false
            if(IsApperaingComplete)
            {
                // The result of IsProcessingTapGesture is ignored here. Global.CustomPopUpObj is
                // then cleared so a later navigation does not act on the same popup object.
                IsProcessingTapGesture(Global.CustomPopUpObj);
                Global.CustomPopUpObj = null;
            }
        }
    }
}
