/*
 * Exercises the app's account classes (TTAuthentication, TTHttp, SettingInfo) directly against a
 * real ParkingServer started for each test, without any screens. StartServerAndPhone starts the
 * server, points the app at it and at a fresh storage folder through environment variables, and
 * reloads SettingInfo, so each test begins with empty storage. The server is disposed at the end
 * of each test by await using. Passwords are sent as lowercase MD5 hex built by Md5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeZa.Tests
{
    public class AccountTests
    {
        // A user in the server's seed.json; the password is "Parking123".
        const string SeededPhone = "60123456789";

        [Fact]
        public async Task Login_takes_the_right_password_and_keeps_the_session()
        {
            await using var server = await StartServerAndPhone();

            // A wrong password must return false and leave no token behind.
            Assert.False(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Parking124")));
            Assert.Null(SettingInfo.token);

            Assert.True(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Parking123")));
            string token = SettingInfo.token;
            Assert.False(string.IsNullOrEmpty(token));

            // What a restart reads back from the phone's storage.
            SettingInfo.Refresh();
            Assert.Equal(token, SettingInfo.token);
            Assert.True(SettingInfo.IsLoggedIn);
            Assert.Equal(1, SettingInfo.User_ID);
            Assert.Equal("Aina Rahman", SettingInfo.UserFullName);

            // The profile GET uses the stored token; these tests treat Code 0 as success.
            var profile = await TTHttp.Instance.GET(TTHttpURL.urlGetProfile);
            Assert.Equal(0, profile.Code);
            Assert.Equal("aina.rahman@mail.example", (string)((JObject)profile.JsonData)["accountInfo"]["email"]);
        }

        [Fact]
        public async Task A_verified_phone_registers_and_the_new_account_logs_in()
        {
            await using var server = await StartServerAndPhone();
            const string phone = "60187654321";

            var verification = await TTHttp.Instance.POST(TTHttpURL.urlPhoneVerification,
                new Dictionary<string, string> { { "phoneNo", phone }, { "appId", "1" } }, false);
            Assert.True(verification.IsSuccess);
            Assert.Equal(0, verification.Code);
            // The tokenId from the verification answer is what RegisterUser is given for this
            // number.
            int tokenId = (int)((JObject)verification.JsonData)["tokenId"];

            int result = await TTAuthentication.Instance.RegisterUser(tokenId, phone, "Mei", "Lim",
                new DateTime(1995, 5, 20), "VBN3344", Md5("NewPass1"), "mei.lim@mail.example");
            Assert.Equal((int)HttpResultCode.Success, result);

            // Logging out clears the token, so the next LoginAuth proves the new password rather
            // than reusing a leftover session.
            await TTAuthentication.Instance.LogoutUser();
            Assert.Null(SettingInfo.token);

            Assert.True(await TTAuthentication.Instance.LoginAuth(phone, Md5("NewPass1")));
            Assert.Equal("Mei Lim", SettingInfo.UserFullName);

            // Asking to verify the same number again once it is registered answers RecordExist
            // instead of a new token.
            var again = await TTHttp.Instance.POST(TTHttpURL.urlPhoneVerification,
                new Dictionary<string, string> { { "phoneNo", phone }, { "appId", "1" } }, false);
            Assert.Equal((int)HttpResultCode.RecordExist, again.Code);
        }

        [Fact]
        public async Task A_token_the_server_let_expire_is_renewed_and_the_call_goes_through()
        {
            await using var server = await StartServerAndPhone();
            Assert.True(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Parking123")));
            string oldToken = SettingInfo.token;

            var state = server.Services.GetRequiredService<ParkingServer.State>();
            // The session is expired on the server side only, by moving its expiry a minute into
            // the past under the Gate lock; the phone still holds the old token.
            lock (state.Gate)
                state.Sessions[oldToken].ExpiresUtc = DateTime.UtcNow.AddMinutes(-1);

            // The first GET after that still succeeds and leaves a different token stored, so the
            // client renewed the session by itself.
            var profile = await TTHttp.Instance.GET(TTHttpURL.urlGetProfile);
            Assert.Equal(0, profile.Code);
            Assert.NotEqual(oldToken, SettingInfo.token);

            // With false as the second argument the call fails with InvalidToken, even though a
            // renewed token is now stored.
            var refused = await TTHttp.Instance.GET(TTHttpURL.urlGetProfile, false);
            Assert.False(refused.IsSuccess);
            Assert.Equal((int)HttpResultCode.InvalidToken, refused.Code);
        }

        /// <summary>
        /// A server on a free loopback port and a phone with empty storage, pointed at it.
        /// </summary>
        static async Task<WebApplication> StartServerAndPhone()
        {
            var (server, address) = await ParkingServer.Program.StartAsync();
            // Both variables must be set before SettingInfo.Refresh, which makes the app read the
            // new address and the empty folder; CreateTempSubdirectory gives each test its own
            // folder.
            Environment.SetEnvironmentVariable("EVMEZA_SERVER", address);
            Environment.SetEnvironmentVariable("EVMEZA_DEVICE_DIR", Directory.CreateTempSubdirectory("evmeza-device-").FullName);
            SettingInfo.Refresh();
            return server;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes the 16-byte digest as 32 lowercase hex characters, the
        /// form these tests pass as a password.
        /// </summary>
        static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
