/*
 * Signs the user in and out and keeps the session alive. LoginAuth sends the phone number and the
 * MD5 password hash to the login path, takes the token with its expiry and the server clock, then
 * (unless told otherwise) fetches the user's data from the generate-login-data path, and stores it
 * all in SettingInfo. A silent login (third argument false, as CommonService.verifyToken and TTHttp
 * use it) first tries to renew the held token at the refresh path and signs in again only when that
 * fails. RegisterUser creates an account from a verified phone and signs it in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvmeZa.Constant;

namespace EvmeZa.General
{
    public class TTAuthentication
    {
        public static TTAuthentication Instance { get; } = new TTAuthentication();

        /// <summary>
        /// A session is renewed this many seconds before the server would end it.
        /// </summary>
        const int RenewMarginSeconds = 30;

        readonly SemaphoreSlim renewGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The token of the last login, kept so that LogoutUser can end it even after the pages
        /// have cleared SettingInfo.
        /// </summary>
        string sessionToken;

        public async Task<bool> LoginAuth(string userName, string password, bool isLoadLoginData = true)
        {
            if (!isLoadLoginData && !string.IsNullOrEmpty(SettingInfo.token) && await RefreshAuth().ConfigureAwait(false))
            {
                return true;
            }

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            var body = new Dictionary<string, object>
            {
                { "username", userName },
                { "password", password },
                { "appId", SettingInfo.appID },
                { "mobileId", SettingInfo.MobileID },
                { "mobilePushId", SettingInfo.PushId }
            };
            var response = await TTHttp.Instance.POST(TTHttpURL.urlLoginAuth, false, JsonConvert.SerializeObject(body)).ConfigureAwait(false);
            if (!response.IsSuccess || response.Code != (int)HttpResultCode.Success || !(response.JsonData is JObject session))
            {
                return false;
            }

            SettingInfo.UserName = userName;
            SettingInfo.Password = password;
            ApplySession(session);

            if (isLoadLoginData && !await LoadLoginData().ConfigureAwait(false))
            {
                return false;
            }

            SettingInfo.IsLoggedIn = true;
            SettingInfo.StoreCurrentSetting();
            BackDoorHandler.OnUserLoggedIn();
            return true;
        }

        /// <summary>
        /// Returns the server's result code: 0 when the account was made and signed in, 29/30/31
        /// when the phone and/or email are taken, another code on any other failure.
        /// </summary>
        public async Task<int> RegisterUser(int tokenId, string phoneNo, string firstName, string lastName, DateTime dob, string carPlate, string md5Password, string email)
        {
            var body = new Dictionary<string, object>
            {
                { "tokenId", tokenId },
                { "username", phoneNo },
                { "firstName", firstName },
                { "lastName", lastName },
                { "dob", dob.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                { "carPlate", carPlate },
                { "password", md5Password },
                { "email", email },
                { "appId", SettingInfo.appID }
            };
            var response = await TTHttp.Instance.POST(TTHttpURL.urlRegistration, false, JsonConvert.SerializeObject(body)).ConfigureAwait(false);
            if (!response.IsSuccess || response.Code != (int)HttpResultCode.Success)
            {
                return response.Code == (int)HttpResultCode.Success ? (int)HttpResultCode.Exception : response.Code;
            }

            bool isLoggedIn = await LoginAuth(phoneNo, md5Password).ConfigureAwait(false);
            return isLoggedIn ? (int)HttpResultCode.Success : (int)HttpResultCode.Exception;
        }

        /// <summary>
        /// Ends the session at the server and forgets the token; the rest of SettingInfo is the
        /// caller's to keep or clear.
        /// </summary>
        public async Task LogoutUser()
        {
            string token = string.IsNullOrEmpty(SettingInfo.token) ? sessionToken : SettingInfo.token;
            if (!string.IsNullOrEmpty(token))
            {
                await TTHttp.Instance.SendOnce(HttpMethod.Post, TTHttpURL.urlLogoutAuth, null, token).ConfigureAwait(false);
            }

            sessionToken = null;
            SettingInfo.token = null;
            if (SettingInfo.DoCredentialsExist())
            {
                SettingInfo.StoreCurrentSetting();
            }
        }

        /// <summary>
        /// Renews the held session when it is about to expire, by the same reckoning as
        /// CommonService.verifyToken: device seconds since the login against the token's lifetime
        /// by the server's clock.
        /// </summary>
        internal async Task CheckSession()
        {
            string token = SettingInfo.token;
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            long elapsed = UnixTime(DateTime.Now) - UnixTime(SettingInfo.lastSyncDeviceTime);
            long lifetime = SettingInfo.expiredIn - UnixTime(SettingInfo.LastSyncUtcTime);
            if (elapsed > lifetime - RenewMarginSeconds)
            {
                await RenewSession(token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Renews a session the server no longer takes. Calls that arrive together renew once: a
        /// caller whose token was already replaced only gets the news.
        /// </summary>
        internal async Task<bool> RenewSession(string expiredToken)
        {
            await renewGate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (SettingInfo.token != expiredToken)
                {
                    return !string.IsNullOrEmpty(SettingInfo.token);
                }
                return await LoginAuth(SettingInfo.UserName, SettingInfo.Password, false).ConfigureAwait(false);
            }
            finally
            {
                renewGate.Release();
            }
        }

        async Task<bool> RefreshAuth()
        {
            var response = await TTHttp.Instance.SendOnce(HttpMethod.Post, TTHttpURL.urlRefreshAuth, null, SettingInfo.token).ConfigureAwait(false);
            if (!response.IsSuccess || response.Code != (int)HttpResultCode.Success || !(response.JsonData is JObject session))
            {
                return false;
            }

            ApplySession(session);
            SettingInfo.StoreCurrentSetting();
            return true;
        }

        async Task<bool> LoadLoginData()
        {
            var response = await TTHttp.Instance.SendOnce(HttpMethod.Post, TTHttpURL.urlGetLoginData, null, SettingInfo.token).ConfigureAwait(false);
            if (!response.IsSuccess || response.Code != (int)HttpResultCode.Success || !(response.JsonData is JObject user))
            {
                return false;
            }

            SettingInfo.User_ID = (int?)user["userId"] ?? SettingInfo.User_ID;
            SettingInfo.FirstName = (string)user["firstName"];
            SettingInfo.LastName = (string)user["lastName"];
            SettingInfo.UserFullName = (string)user["fullName"];
            SettingInfo.Email = (string)user["email"];
            SettingInfo.Gender = (string)user["gender"];
            SettingInfo.ProfilePhoto = (string)user["profilePhoto"];
            SettingInfo.Language = (string)user["language"] ?? SettingInfo.Language;
            SettingInfo.DateFormat = (int?)user["dateFormat"] ?? SettingInfo.DateFormat;
            SettingInfo.TimeFormat = (int?)user["timeFormat"] ?? SettingInfo.TimeFormat;
            SettingInfo.IsNotificationOn = (bool?)user["isEnableNotification"] ?? SettingInfo.IsNotificationOn;
            return true;
        }

        static long UnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// The server sends the token, its end as Unix seconds (expiredIn) and its UTC clock
        /// ("yyyy-MM-ddTHH:mm:ss").
        /// </summary>
        void ApplySession(JObject session)
        {
            sessionToken = (string)session["token"];
            SettingInfo.token = sessionToken;
            SettingInfo.expiredIn = (int)session["expiredIn"];
            SettingInfo.User_ID = (int?)session["userId"] ?? SettingInfo.User_ID;
            SettingInfo.LastSyncUtcTime = DateTime.SpecifyKind(DateTime.Parse((string)session["serverTime"], CultureInfo.InvariantCulture), DateTimeKind.Utc);
            SettingInfo.lastSyncDeviceTime = DateTime.Now;
        }
    }
}
