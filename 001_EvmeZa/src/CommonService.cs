/*
 * Holds app-wide helpers and shared state for a Xamarin.Forms client: lazily created platform and
 * JSON services, connectivity and permission checks, cached country and version-control data
 * fetched over HTTP, update prompts, and small formatting utilities. Most calls go through the
 * systemInfo dependency service, and results such as countryData, appVC and the status flags live
 * in static fields that other pages read. CheckForUpdate only acts once UpdateAppVC or
 * UpdateAppVCAsync has filled appVC. TTLoadingView tracks one loader popup so that Dismiss can
 * remove it again, and DimissAll clears every loader on the popup stack.
 */
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Pages.Enums;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Globalization;
using System.Security.Cryptography;
using EvmeZa.General;
using Xamarin.Essentials;
using System.Net;
using EvmeZa.Object;

namespace EvmeZa
{
    public static class CommonService
    {
        /// <summary>
        /// Filled once by GetCountryObj after a successful parse and returned from then on without
        /// another request.
        /// </summary>
        public static CountryListObj countryData = null;

        private static SystemService.ISystemInfo _systemInfo = null;
        private static JsonSerializer _JsonCoder = null;

        public static SystemService.ISystemInfo systemInfo
        {
            get
            {
                // Resolved on first access; if the lookup throws, the field stays null, the getter
                // returns null, and the next access tries again.
                if (_systemInfo == null)
                {
                    try
                    {
                        _systemInfo = Xamarin.Forms.DependencyService.Get <SystemService.ISystemInfo>();
                    }
                    catch
                    {
                        Console.WriteLine("Exception : Unable to initalize Dependency Service");
                    }
                }

                return _systemInfo;
            }           
        }
      
        public static JsonSerializer JsonCoder
        {
            get {
                // A single serializer is created on first use and shared by every later caller.
                if (_JsonCoder == null)
                {
                    _JsonCoder = new JsonSerializer();
                }
                 
                return _JsonCoder;
            }
        }

        /// <summary>
        /// The input is lowercased and trimmed before comparison, so " Male " matches; any other
        /// value, including an empty string, yields "-". A null argument throws at ToLower.
        /// </summary>
        public static string getGender(string gender)
        {
            if ("male".Equals(gender.ToLower().Trim()))
            {
                return SystemService.ResourceLoader.Instance.GetString("male");
            }
            else if("female".Equals(gender.ToLower().Trim()))
            {
                return SystemService.ResourceLoader.Instance.GetString("female");
            }

            return "-";
        }

        /// <summary>
        /// Returns the digest as lowercase hex, two characters per byte, so 16 bytes give a
        /// 32-character string; null or empty input returns null rather than hashing.
        /// </summary>
        public static string MD5Hash(string input)
        {

            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            MD5CryptoServiceProvider objMD5CryptoService = new MD5CryptoServiceProvider();

            byte[] retVal = objMD5CryptoService.ComputeHash(new UTF8Encoding().GetBytes(input));

            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Captured from the culture current when the class is first used and reused by
        /// checkMobileType for case-insensitive searches.
        /// </summary>
        public static CompareInfo _ci = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
        /// <summary>
        /// Records the last value passed to ChangeStatusItemColor, on every platform.
        /// </summary>
        public static bool IsWhiteStatusBar = false;
        /// <summary>
        /// Keeps CheckConnectivity from stacking more than one offline dialog; it is cleared when
        /// that dialog disappears or the connection returns.
        /// </summary>
        public static bool internetDialogIsShow = false;
        /// <summary>
        /// True only while an Android permission request is pending; RequestAppPermission clears it
        /// inside the completion callback.
        /// </summary>
        public static bool isRequestingPermission = false;
        public static bool isCancelPopupBack = false;
        public static bool isIgnoreBack = false;

        /// <summary>
        /// Re-logs in with the stored credentials once the token lifetime has run out, and
        /// otherwise returns true without a request.
        /// </summary>
        public static async Task<bool> verifyToken()
        {

            int lastSyncDT = General.TTDateTime.getUnixTime(SettingInfo.lastSyncDeviceTime);

            int currentDT = General.TTDateTime.getUnixTime(DateTime.Now);

            // Time elapsed on the device since the last sync, in the units getUnixTime returns.
            int diff = currentDT - lastSyncDT;

            // Lifetime the token had at sync time: the stored expiry minus the server sync time.
            // Example: expiredIn 5000 and LastSyncUtcTime 2000 give 3000; a last device sync at
            // 100 and now at 3200 give diff 3100, so LoginAuth runs.
            int expiredIn = SettingInfo.expiredIn - General.TTDateTime.getUnixTime(SettingInfo.LastSyncUtcTime);
        
            if (diff > expiredIn)
            {
                var authResult = await General.TTAuthentication.Instance.LoginAuth(SettingInfo.UserName, SettingInfo.Password, false);
                return authResult;
            }
        

            return true;

        }

        /// <summary>
        /// Maps the platform string to a code: "1" for iOS, "2" for Android, "3" for HMS, "0"
        /// otherwise.
        /// </summary>
        public static string checkMobileType()
        {
            string platform_str = systemInfo.GetPlatForm();

            bool isIOS = _ci.IndexOf(platform_str, "ios", CompareOptions.IgnoreCase) >= 0;
            bool isAndroid = _ci.IndexOf(platform_str, "android", CompareOptions.IgnoreCase) >= 0;
            bool isHuawei = _ci.IndexOf(platform_str, "hms", CompareOptions.IgnoreCase) >= 0;

            // Order decides ties: a string containing both "android" and "hms" returns "2",
            // because the Android test comes first.
            if (isIOS)
            {
                return "1";
            }
            else if (isAndroid)
            {
                return "2";
            }
            else if (isHuawei)
            {
                return "3";
            }
            else
            {
                return "0";
            }

        }

        /// <summary>
        /// Reading this property also updates App.IsOfflineMode as a side effect, so even a plain
        /// status check refreshes that flag.
        /// </summary>
        public static bool IsOnline {
            get {
                var isOnline = Connectivity.NetworkAccess == global::Xamarin.Essentials.NetworkAccess.Internet;
                App.IsOfflineMode = !isOnline;
                return isOnline;
            }
        }

        /// <summary>
        /// Shows the offline dialog once while there is no internet and closes it when a later call
        /// finds the connection back; returns the current online state.
        /// </summary>
        public static bool CheckConnectivity()
        {
            var isOnline = Connectivity.NetworkAccess == global::Xamarin.Essentials.NetworkAccess.Internet;
            App.IsOfflineMode = !isOnline;

            if (!isOnline)
            {
                if (!internetDialogIsShow)
                {
                    internetDialogIsShow = true;
                    TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(SystemService.ResourceLoader.Instance.GetString("request_timeout"), SystemService.ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                    // Try again dismisses the dialog and checks again, which reopens it if the
                    // device is still offline.
                    internetDialog.AddButton(new TTAlertButton(SystemService.ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                        internetDialogIsShow = false;
                        internetDialog.Dismiss();
                        CheckConnectivity();
                    }, null));
                    // Clears the flag however the dialog closes, so a later offline check can show
                    // it again.
                    internetDialog.Disappearing += (sender, e) => { internetDialogIsShow = false; };
                    internetDialog.Show(false);
                }
            }
            else
            {
                if (internetDialogIsShow)
                {
                    internetDialogIsShow = false;
                    // Closing runs on the main thread and pops whatever popup is on top of the
                    // stack at that moment.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(false);
                        }

                    });
                }
            }

            return isOnline;
        }

        /// <summary>
        /// A null list returns null, and an empty list returns an empty array. Guid.Parse throws on
        /// any element that is not a valid GUID string, so one bad entry fails the whole call.
        /// </summary>
        public static Guid[] ConvertToGuid(List<string> strArr)
        {
            if (strArr == null)
            {
                return null;
            }

            Guid[] gdList = new Guid[strArr.Count];
            for (int i = 0; i < strArr.Count; i++)
            {
                gdList[i] = Guid.Parse(strArr[i]);
            }

            return gdList;

        }

        /// <summary>
        /// Builds an ARGB string by scaling each 0–1 channel to 0–255 and truncating. Example: R 1,
        /// G 0.5, B 0, A 1 give 255, 127, 0, 255, so the result is "#FFFF7F00".
        /// </summary>
        public static string GetHexString(Color color)
        {
            var red = (int)(color.R * 255);
            var green = (int)(color.G * 255);
            var blue = (int)(color.B * 255);
            var alpha = (int)(color.A * 255);
            var hex = $"#{alpha:X2}{red:X2}{green:X2}{blue:X2}";
            return hex;
        }

        /// <summary>
        /// Platform answers are cached in nullable fields, so RuntimePlatform is read only on first
        /// access.
        /// </summary>
        private static bool? _IsIOS;
        public static bool IsIOS
        {
            get
            {
                if (!_IsIOS.HasValue)
                    _IsIOS = (Xamarin.Forms.Device.RuntimePlatform == "iOS");
                return _IsIOS.Value;
            }
        }

        private static bool? _IsAndroid;
        public static bool IsAndroid
        {
            get
            {
                if (!_IsAndroid.HasValue)
                    _IsAndroid = (Xamarin.Forms.Device.RuntimePlatform == "Android");
                return _IsAndroid.Value;
            }
        }

        public static sPermissionStatus GetAppPermission(AppPermission type)
        {
            sPermissionStatus status = systemInfo.permissionStatus(type);
            return status;
        }

        /// <summary>
        /// On Android, isRequestingPermission stays true until the platform callback runs. On iOS
        /// the handler is passed straight through and the flag is left alone. On any other platform
        /// nothing is requested and the handler is never invoked.
        /// </summary>
        public static void RequestAppPermission(AppPermission type, Action<bool> CompletionHandler = null)
        {
            if (IsAndroid)
            {
                isRequestingPermission = true;

                systemInfo.requestPermission(type, (isAllow) =>
                {
                    CompletionHandler?.Invoke(isAllow);
                    isRequestingPermission = false;
                });

            }
            else if (IsIOS)
            {
                systemInfo.requestPermission(type, CompletionHandler);
            }
        }

        public static void RequestPermission_FirstLaunch()
        {
            systemInfo.RequestAppPermission_FirstLaunch();
        }

       
        public static double GetScreenWidth()
        {
            return systemInfo.GetAppWidth();
        }

        public static double GetScreenHeight()
        {
            return systemInfo.GetAppHeight();
        }

        //Note: status bar color only work for iOS and Android
        /// <summary>
        /// false: black item color
        /// true: white item color
        /// </summary>
        /// <param name="isWhite"></param>
        public static void ChangeStatusItemColor(bool isWhite = true)
        {
            // Stored before the platform branch, so the flag changes even where no colour is
            // applied.
            IsWhiteStatusBar = isWhite;
            if (Device.RuntimePlatform == "Android")
            {
                systemInfo.UpdateStatusItemColor(isWhite);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                Color textColor = isWhite ? Color.White : Color.Black;

                // On iOS the bar text colour is set on the main NavigationPage or, failing that,
                // on the navigation page of the tab currently selected; other page shapes are left
                // unchanged.
                if (App.Instance.MainPage is NavigationPage)
                {
                    var navPage = (App.Instance.MainPage as NavigationPage);
                    navPage.BarTextColor = textColor;
                }
                else if ((App.Instance.mainTabbedPage != null))
                {
                    CustomTabbedPage tabPage = App.Instance.mainTabbedPage;

                    if (tabPage.CurrentPage is NavigationPage)
                    {
                        var navPage = (tabPage.CurrentPage as NavigationPage);
                        navPage.BarTextColor = textColor;
                    }
                }

            }
        }

        public static string SerializeDict(object values)
        {
            return JsonConvert.SerializeObject(values);
        }

        public static string GetDeviceTimeZone()
        {
            // The result is "UTC" followed by the local offset of DateTime.Now in the "zzzz"
            // format.
            return "UTC" + DateTime.Now.ToString("zzzz");
        }

        public static async Task<CountryListObj> GetCountryObj()
        {
            if (countryData == null)
            {
                // Appending the current time makes each request URL distinct.
                string tUrl = (TTHttp.COUNTRYLIST + "?t=" + System.DateTime.Now.ToString());
                // ConfigureAwait(false) lets the rest of this method continue off the UI thread.
                var respContent = await TTHttp.Instance.GETRAW(tUrl, false).ConfigureAwait(false);

                if (respContent != null) //if succcess obj
                {
                    Console.WriteLine(respContent);
                    try
                    {
                        countryData = JsonConvert.DeserializeObject<CountryListObj>(respContent);

                        if (countryData != null)
                        {
                            countryData.CountryPhoneList = new List<Item>();
                            countryData.CountryList = new List<Item>();

                            // Each prefix entry becomes two list items that share the label
                            // "Country (Code)": one keyed by country name and one keyed by
                            // dialling code. Example: "Japan" and "+81" both display as "Japan
                            // (+81)".
                            foreach (CountryObj country in countryData.prefixes)
                            {
                                countryData.CountryList.Add(new Item(country.Country, country.Country + " (" + country.Code + ")", null));
                                countryData.CountryPhoneList.Add(new Item(country.Code, country.Country + " (" + country.Code + ")", null));
                            }
                        }

                        return countryData;
                    }
                    catch
                    {
                        // Failures return a fresh empty object without setting countryData, so the
                        // next call requests the list again.
                        return new CountryListObj();
                    }
                }
                else
                {
                    return new CountryListObj();
                }

            }

            return countryData;

        }

        public static AppVersionControl appVC = null;

        /// <summary>
        /// Does the same work as UpdateAppVCAsync, but it returns void, so callers cannot wait for
        /// appVC to be set before calling CheckForUpdate.
        /// </summary>
        public static async void UpdateAppVC()
        {
            if (!CommonService.IsOnline)
            {
                return;
            }
            
            string tUrl = (TTHttp.VERSION_CONTROL + "?t=" + DateTime.Now.ToString());
            var respContent = await TTHttp.Instance.GETRAW(tUrl, false).ConfigureAwait(false);

            if (respContent != null) //if succcess obj
            {
                try
                {
                    appVC = JsonConvert.DeserializeObject<AppVersionControl>(respContent);

                    // The version-control response also carries the parking radius and language
                    // version, which are copied into the settings.
                    SettingInfo.ParkingRadius = appVC.radius;
                    SettingInfo.languageVersion = appVC.language;
                }
                catch
                {
                    Console.WriteLine("Err, Failed to get App version control file");
                }
            }

        }

        /// <summary>
        /// Awaitable form: awaiting it before CheckForUpdate ensures appVC is filled when the check
        /// runs. When offline it returns at once and leaves appVC as it was.
        /// </summary>
        public static async Task UpdateAppVCAsync()
        {

            if (!CommonService.IsOnline)
            {
                return;
            }

            string tUrl = (TTHttp.VERSION_CONTROL + "?t=" + DateTime.Now.ToString());
            var respContent = await TTHttp.Instance.GETRAW(tUrl, false).ConfigureAwait(false);

            if (respContent != null) //if succcess obj
            {
                try
                {
                    appVC = JsonConvert.DeserializeObject<AppVersionControl>(respContent);

                    SettingInfo.ParkingRadius = appVC.radius;
                    SettingInfo.languageVersion = appVC.language;

                }
                catch
                {
                    Console.WriteLine("Err, Failed to get App version control file");
                }
            }
        }

        /// <summary>
        /// The stored "baseVersion" preference records the highest version already offered as an
        /// optional update. A forced update ignores it, while an optional prompt appears only if
        /// both the installed version and baseVersion are below the maximum.
        /// </summary>
        public static void CheckForUpdate()
        {
            if (CommonService.appVC == null)
            {
                return;
            }

            if (!Xamarin.Essentials.Preferences.ContainsKey("baseVersion"))
            {
                // Seeds the preference in the form each branch parses: dotted for iOS Version
                // objects, an integer for Android codes.
                string defaultValue = CommonService.IsIOS ? "1.0.0" : "1";
                updateBaseVersion(defaultValue);
            }

            if (CommonService.IsIOS)
            {
                try
                {
                    Version appVersion = new Version(systemInfo.Version);
                    Version appMinRequire = new Version(CommonService.appVC.ios_min_version);
                    Version appMaxVersion = new Version(CommonService.appVC.ios_max_version);

                    bool forceUpdate = false;
                    if (appVersion.CompareTo(appMinRequire) < 0)
                    {
                        forceUpdate = true;
                    }

                    // Any exact match with an obsolete version forces the update, even when it is
                    // at or above the minimum.
                    foreach (string stringVersion in CommonService.appVC.ios_obsolete_version)
                    {
                        Version obsoleteVersion = new Version(stringVersion);
                        if (appVersion.CompareTo(obsoleteVersion) == 0)
                        {
                            forceUpdate = true;
                            break;
                        }
                    }

                    if (forceUpdate) //is this a must update?
                    {
                        ShowForceUpdateAlert();
                    }
                    else
                    {

                        Version baseVersion = new Version(Xamarin.Essentials.Preferences.Get("baseVersion", "1.0.0"));
                        if (appVersion.CompareTo(appMaxVersion) < 0 && baseVersion.CompareTo(appMaxVersion) < 0)
                        {
                            //update available is an overal check
                            // appMax > appVersion
                            // baseVersion < appMax
                            // eg: appVersion 1.2.0, baseVersion 1.1.0, appMaxVersion 1.3.0
                            ShowOptionalUpdateAlert(CommonService.appVC);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Parse errors on the iOS path, such as a malformed version string, end up
                    // here and are shown as a dialog instead of being thrown.
                    TTAlertBox_Dialog.ShowMsgDialog("CheckForUpdate Error", ex.Message, TTAlertType.Alert);
                }
            }
            else
            {

                // The Android path compares integer version codes. Here int.Parse failures are not
                // caught and propagate to the caller.
                var appVersion = CommonService.systemInfo.VersionCode;

                // Example: min code "10", installed "12" and obsolete codes containing "12" force
                // an update; with min "10" and installed "12" alone, it does not.
                var forceUpdate = int.Parse(CommonService.appVC.android_min_code) > int.Parse(appVersion) || CommonService.appVC.android_obsolete_code.Contains(appVersion);

                if (forceUpdate)
                {
                    ShowForceUpdateAlert();
                }
                else
                {
                    int baseVersion = int.Parse(Xamarin.Essentials.Preferences.Get("baseVersion", "1"));

                    // Example: max "15", installed "12" and base "1" show the optional prompt;
                    // once the prompt sets base to "15", no prompt appears until the maximum
                    // rises.
                    if (int.Parse(CommonService.appVC.android_max_code) > int.Parse(appVersion) && baseVersion < int.Parse(CommonService.appVC.android_max_code))
                    {
                        ShowOptionalUpdateAlert(CommonService.appVC);
                    }
                }
            }

        }

        /// <summary>
        /// The only button starts the app update without dismissing, and the close icon is hidden,
        /// so the alert stays on screen.
        /// </summary>
        private static void ShowForceUpdateAlert()
        {
            TTAlertBox_Dialog forceUpdateAlert = new TTAlertBox_Dialog(SystemService.ResourceLoader.Instance.GetString("new_version_available"), SystemService.ResourceLoader.Instance.GetString("aicb_new_version_msg"), true, false, TTAlertType.Alert);
            forceUpdateAlert.IsShowCloseIcon = false;

            TTAlertButton alertButton = new TTAlertButton(SystemService.ResourceLoader.Instance.GetString("update_now"), TTAlertButtonType.Default, () =>
            {
                systemInfo.UpdateApp();
            }, null);

            forceUpdateAlert.AddButton(alertButton);

            // Shown on the main thread, because CheckForUpdate can run after ConfigureAwait(false)
            // continuations.
            Device.BeginInvokeOnMainThread(() =>
            {
                forceUpdateAlert.Show(false);
            });
        }

        private static void ShowOptionalUpdateAlert(AppVersionControl appVC)
        {
            TTAlertBox_Dialog optionalUpdateAlert = new TTAlertBox_Dialog(SystemService.ResourceLoader.Instance.GetString("updates_available"), SystemService.ResourceLoader.Instance.GetString("aicb_update_available_msg"), true, true, TTAlertType.Alert);

            TTAlertButton alertButton = new TTAlertButton(SystemService.ResourceLoader.Instance.GetString("update_now"), TTAlertButtonType.Default, () =>
            {
                optionalUpdateAlert.Dismiss();
                systemInfo.UpdateApp();
            }, null);

            TTAlertButton later_alertButton = new TTAlertButton(SystemService.ResourceLoader.Instance.GetString("later"), TTAlertButtonType.Default, () =>
            {
                optionalUpdateAlert.Dismiss();
            }, null);

            optionalUpdateAlert.AddButton(alertButton);
            optionalUpdateAlert.AddButton(later_alertButton);

            // Closing the prompt by either button, or by any other means, records the offered
            // maximum as baseVersion, so the same version is not offered again.
            optionalUpdateAlert.Disappearing += async (s, e) =>
            {
                updateBaseVersion(CommonService.IsIOS ? appVC.ios_max_version : appVC.android_max_code);
            };

            Device.BeginInvokeOnMainThread(() =>
            {
                optionalUpdateAlert.Show(false);
            });
        }

        /// <summary>
        /// Sends the current date, time, language, push and notification settings in one PUT and
        /// reports only whether it succeeded. Formats go as strings and the notification flag as
        /// "1" or "0".
        /// </summary>
        public static async Task<bool> PushUserSetting()
        {

            Dictionary<string, string> body = new Dictionary<string, string>
            {
                { "dateFormat", string.Format("{0}", SettingInfo.DateFormat)},
                { "timeFormat", string.Format("{0}", SettingInfo.TimeFormat)},
                { "language", SettingInfo.Language },
                { "mobilePushId", SettingInfo.PushId },
                { "isEnableNotification", SettingInfo.IsNotificationOn ? "1" : "0" }
            };


            var response = await TTHttp.Instance.PUT(Constant.TTHttpURL.urlUpdateUserSetting, body, true).ConfigureAwait(false);
            return response.IsSuccess;

        }

        public static void updateBaseVersion(string version)
        {
            Xamarin.Essentials.Preferences.Set("baseVersion", version);
        }

        /// <summary>
        /// Joins the weekday names with ", " and then trims the trailing separator. Example: two
        /// days give "A, B, " and then "A, B". An empty list gives "", and a null list throws.
        /// </summary>
        public static string GetEffectiveDateStr(List<int> dayList)
        {
            string effectiveDay = "";
            foreach (int i in dayList)
            {
                effectiveDay += General.TTDateTime.getDateOfWeekStr(i) + ", ";
            }

            if (!string.IsNullOrEmpty(effectiveDay))
            {
                effectiveDay = effectiveDay.Substring(0, effectiveDay.Length - 2);
            }

            return effectiveDay;
        }

        /// <summary>
        /// Saves the downloaded bytes under the profile-image folder and returns the full path.
        /// Write failures, including null bytes, return null, while exceptions from the download
        /// itself are not caught here.
        /// </summary>
        public static async Task<string> DownloadProfileImage(string filename)
        {
            string path = systemInfo.GetDownloadPath(Constant.Constants.PROFILE_IMG, false);
            string filePath = Path.Combine(path, filename);
            string url = TTHttp.USER_PHOTO_AWS_FOLDER + filename;

            var imageBytes = await TTHttp.Instance.DownloadAWS(url);

            try
            {
                File.WriteAllBytes(filePath, imageBytes);
                return filePath;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed Download Profile photo : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Replaces only the first match. Example: "a-b-c" with "-" → "+" gives "a+b-c". IndexOf
        /// here is culture-sensitive, and an empty search string matches at position 0, so replace
        /// is prepended.
        /// </summary>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }

    /// <summary>
    /// A language pack: its code, its version, its list of text entries and when it was last
    /// updated, all set through the constructor.
    /// </summary>
    public class LangObj
    { 
        public string languageCode { get; set; }
        public string version { get; set; }

        public List<LangJson> data { get; set; }
        public DateTime lastUpdate { get; set; }

        public LangObj(string langCode, string ver, List<LangJson> langData, DateTime lastUpdated)
        {
            this.languageCode = langCode;
            this.version = ver;
            this.data = langData;
            this.lastUpdate = lastUpdated;
        }
    }

    /// <summary>
    /// One key and its translated text; the empty constructor lets it be created with no arguments
    /// and filled through its setters.
    /// </summary>
    public class LangJson
    {
        public string textkey { get; set; }
        public string description { get; set; }

        public LangJson()
        {
        }
    }

    public static class TTLoadingView
    {
        /// <summary>
        /// Only the most recently shown loader is remembered, so Dismiss removes that one alone.
        /// </summary>
        private static Pages.Views.TTLoaderView loaderView;

        public static async System.Threading.Tasks.Task ShowLoading()
        {
            // A new loader replaces the stored reference, so an earlier loader that is still open
            // can only be removed by DimissAll.
            var loader = loaderView = new Pages.Views.TTLoaderView();

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await PopupNavigation.Instance.PushAsync(loader, false);
            });
        }

        public static async System.Threading.Tasks.Task Dismiss()
        {
            if (loaderView != null)
            {
                // Removal happens only while this loader is still on the popup stack; if something
                // else already removed it, the reference is kept until the next ShowLoading.
                if (PopupNavigation.Instance.PopupStack.Contains(loaderView))
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loaderView, true);
                    });

                    loaderView = null;
                }
            }

        }

        public static async System.Threading.Tasks.Task DimissAll()
        {
            // ToList takes a snapshot first, so removing pages does not alter the collection being
            // iterated; every loader is removed without animation.
            var loadingPages = PopupNavigation.Instance.PopupStack.Where(x => x is Pages.Views.TTLoaderView).ToList();

            if (loadingPages.Count > 0)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    foreach (var page in loadingPages)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(page, false);
                    }
                });
            }
        }
    }

}
