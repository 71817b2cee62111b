/*
 * The signed-in user's session and the app settings, held in memory for every page and kept in the
 * device's Preferences so that a login survives a restart. The user part is stored as one JSON
 * string in the shape of User_Settings under Constants.APPSETTING_USERINFO_KEY; the token's timing
 * (expiry and the server and device clocks when it was issued), the push id and the backdoor's
 * live/test choice have keys of their own. Nothing is written until StoreCurrentSetting is called.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Essentials;
using EvmeZa.Constant;
using EvmeZa.Object;

namespace EvmeZa.General
{
    public static class SettingInfo
    {
        const string SessionExpiredInKey = "SESSION_EXPIRED_IN";
        const string SessionSyncUtcKey = "SESSION_SYNC_UTC";
        const string SessionSyncDeviceKey = "SESSION_SYNC_DEVICE";

        static SettingInfo()
        {
            Refresh();
        }

        // User, as stored in User_Settings
        public static int User_ID { get; set; }
        public static string UserName { get; set; }
        /// <summary>
        /// The MD5 hash of the password, never the password itself.
        /// </summary>
        public static string Password { get; set; }
        public static string FirstName { get; set; }
        public static string LastName { get; set; }
        /// <summary>
        /// The first and last name together (the profile pages change those two alone); the stored
        /// full name until they are known.
        /// </summary>
        public static string UserFullName
        {
            get => string.IsNullOrEmpty(FirstName + LastName) ? userFullName : (FirstName + " " + LastName).Trim();
            set => userFullName = value;
        }
        static string userFullName;
        public static string Email { get; set; }
        public static string Gender { get; set; }
        public static string ProfilePhoto { get; set; }
        public static string MobileID { get; set; }
        public static string token { get; set; }
        public static string Language { get; set; }
        public static int DateFormat { get; set; }
        public static int TimeFormat { get; set; }
        public static bool IsLoggedIn { get; set; }
        public static bool IsNotificationOn { get; set; }

        // Token timing: expiredIn is the Unix time (seconds, UTC) at which the token ends;
        // LastSyncUtcTime and lastSyncDeviceTime are the server's and the device's clocks when it
        // was issued.
        public static int expiredIn { get; set; }
        public static DateTime LastSyncUtcTime { get; set; }
        public static DateTime lastSyncDeviceTime { get; set; }

        public static bool isLive { get; set; }
        public static string PushId { get; private set; }

        // From the server's version-control file, for this run only.
        public static int ParkingRadius { get; set; }
        public static string languageVersion { get; set; }
        public static bool haveOptionalUpdate { get; set; }

        /// <summary>
        /// This app's id at the server, sent with phone verifications.
        /// </summary>
        public static int appID { get; } = 1;
        public static bool IsDebug { get; set; }
        public static bool IsTestFlight { get; set; }
        public static bool IsBLEUnlock { get; set; }

        /// <summary>
        /// The device clock moved by the difference between the server's and the device's clocks
        /// seen at the last login.
        /// </summary>
        public static DateTime currentDateTime
        {
            get
            {
                if (LastSyncUtcTime == default(DateTime) || lastSyncDeviceTime == default(DateTime))
                {
                    return DateTime.Now;
                }
                return DateTime.Now + (LastSyncUtcTime.ToUniversalTime() - lastSyncDeviceTime.ToUniversalTime());
            }
        }

        /// <summary>
        /// True once a user has been stored on this device, even after "logout but remember me".
        /// </summary>
        public static bool DoCredentialsExist()
        {
            return !string.IsNullOrEmpty(UserName);
        }

        public static void StoreCurrentSetting()
        {
            var settings = new User_Settings
            {
                userId = User_ID,
                username = UserName,
                password = Password,
                firstname = FirstName,
                lastname = LastName,
                userFullName = UserFullName,
                email = Email,
                gender = Gender,
                profilePhoto = ProfilePhoto,
                mobileId = MobileID,
                token = token,
                language = Language,
                dateFormat = DateFormat,
                timeFormat = TimeFormat,
                isLoggedIn = IsLoggedIn,
                isNotificationOn = IsNotificationOn
            };
            Preferences.Set(Constants.APPSETTING_USERINFO_KEY, JsonConvert.SerializeObject(settings));
            Preferences.Set(SessionExpiredInKey, expiredIn);
            Preferences.Set(SessionSyncUtcKey, LastSyncUtcTime);
            Preferences.Set(SessionSyncDeviceKey, lastSyncDeviceTime);
        }

        /// <summary>
        /// Forgets the stored user and session; what is in memory stays until
        /// ClearUserSettingsInProperty.
        /// </summary>
        public static void ClearCurrentSetting()
        {
            Preferences.Remove(Constants.APPSETTING_USERINFO_KEY);
            Preferences.Remove(SessionExpiredInKey);
            Preferences.Remove(SessionSyncUtcKey);
            Preferences.Remove(SessionSyncDeviceKey);
            BackDoorHandler.OnUserClearSetting();
        }

        /// <summary>
        /// Puts the in-memory user and session back to a fresh install's values.
        /// </summary>
        public static void ClearUserSettingsInProperty()
        {
            Apply(new User_Settings());
            expiredIn = 0;
            LastSyncUtcTime = default(DateTime);
            lastSyncDeviceTime = default(DateTime);
        }

        /// <summary>
        /// Reloads everything from storage, for a process that did not log in itself (the widget).
        /// </summary>
        public static void Refresh()
        {
            string json = Preferences.Get(Constants.APPSETTING_USERINFO_KEY, null);
            User_Settings settings = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    settings = JsonConvert.DeserializeObject<User_Settings>(json);
                }
                catch (JsonException)
                {
                    Console.WriteLine("SettingInfo: stored settings unreadable, starting afresh");
                }
            }
            Apply(settings ?? new User_Settings());

            expiredIn = Preferences.Get(SessionExpiredInKey, 0);
            LastSyncUtcTime = Preferences.Get(SessionSyncUtcKey, default(DateTime));
            lastSyncDeviceTime = Preferences.Get(SessionSyncDeviceKey, default(DateTime));
            PushId = Preferences.Get(Constants.APPSETTING_PUSHID_KEY, null);
            isLive = Preferences.Get(Constants.APPSETTING_ISBACKDOOR_SIT, true);
        }

        public static void UpdatePushID(string pushId)
        {
            PushId = pushId;
            Preferences.Set(Constants.APPSETTING_PUSHID_KEY, pushId);
        }

        /// <summary>
        /// A fresh install (an empty User_Settings) gets English, notifications on and a new mobile
        /// id.
        /// </summary>
        static void Apply(User_Settings settings)
        {
            User_ID = settings.userId;
            UserName = settings.username;
            Password = settings.password;
            FirstName = settings.firstname;
            LastName = settings.lastname;
            UserFullName = settings.userFullName;
            Email = settings.email;
            Gender = settings.gender;
            ProfilePhoto = settings.profilePhoto;
            MobileID = string.IsNullOrEmpty(settings.mobileId) ? Guid.NewGuid().ToString("N") : settings.mobileId;
            token = settings.token;
            Language = string.IsNullOrEmpty(settings.language) ? LanguageConstant.english_code : settings.language;
            DateFormat = settings.dateFormat;
            TimeFormat = settings.timeFormat;
            IsLoggedIn = settings.isLoggedIn;
            IsNotificationOn = settings.username == null || settings.isNotificationOn;
        }
    }
}
