/*
 * Exercises the app's own service classes directly against the parking server started in-process,
 * with no phone screens involved. Tests that talk to the server first call StartServerAndLogin,
 * which starts the server, points the app at it through environment variables and logs in the
 * seeded user; the returned WebApplication is disposed by await using when the test ends. Profile
 * changes go out through UpdateProfile and are read back through UserProfileData, which leaves its
 * result in the profile field. Most app classes are reached through static Instance members whose
 * state outlives a test, so tests that change the language or a message subscription restore it in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.Pages;
using EvmeZa.SystemService;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// The rules of the profile updates, the notification list and the bell, the language files,
    /// the support offices and account deletion, against the server started in-process, through
    /// the app's own TTHttp, NotificationModel, LanguageHelper and ContactParkingOfficeService.
    /// </summary>
    public class ProfileTests
    {
        /// <summary>
        /// The seeded user's full contact number with its 60 prefix, used to log in and to delete
        /// the account.
        /// </summary>
        const string SeededPhone = "60123456789";

        [Fact]
        public async Task A_new_contact_number_needs_a_change_of_contact_pin_sent_to_it()
        {
            await using var server = await StartServerAndLogin();
            const string newPhone = "60111222333";

            // "999" was never issued as a verification id, so the change is refused as invalid.
            var notVerified = await UpdateProfile(new { accountInfo = new { verificationId = "999", userName = newPhone } });
            Assert.Equal((int)HttpResultCode.InvalidRequest, notVerified.Code);

            // Asks the server to send a pin to the new number; the response carries the tokenId
            // that later updates quote as verificationId.
            var verification = await TTHttp.Instance.POST(TTHttpURL.urlPhoneVerification,
                new Dictionary<string, string> { { "phoneNo", newPhone }, { "tokenType", "4" }, { "appId", "1" } }, false);
            Assert.Equal(0, verification.Code);
            int tokenId = (int)((JObject)verification.JsonData)["tokenId"];

            // A real pin sent to one number doesn't vouch for a different one.
            var otherPhone = await UpdateProfile(new { accountInfo = new { verificationId = tokenId.ToString(), userName = "60111222444" } });
            Assert.Equal((int)HttpResultCode.InvalidRequest, otherPhone.Code);

            var changed = await UpdateProfile(new { accountInfo = new { verificationId = tokenId.ToString(), userName = newPhone } });
            Assert.Equal(0, changed.Code);
            // After the change the new number logs in with the unchanged password and the old
            // number no longer does.
            Assert.True(await TTAuthentication.Instance.LoginAuth(newPhone, Md5("Parking123")));
            Assert.False(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Parking123")));

            // The pin vouches once.
            var again = await UpdateProfile(new { accountInfo = new { verificationId = tokenId.ToString(), userName = newPhone } });
            Assert.NotEqual(0, again.Code);
        }

        [Fact]
        public async Task Password_and_email_changes_are_checked_and_kept()
        {
            await using var server = await StartServerAndLogin();

            // The server refuses a password that isn't a digest like the one Md5 makes, here
            // "plain text", and accepts the 32-character lowercase hex digest.
            Assert.Equal((int)HttpResultCode.InvalidRequest, (await UpdateProfile(new { accountInfo = new { password = "plain text" } })).Code);
            Assert.Equal(0, (await UpdateProfile(new { accountInfo = new { password = Md5("Changed99") } })).Code);
            Assert.True(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Changed99")));

            Assert.Equal((int)HttpResultCode.InvalidRequest, (await UpdateProfile(new { accountInfo = new { email = "not-an-email" } })).Code);
            // An address already held by another seeded user is refused with its own result code
            // rather than as invalid.
            Assert.Equal((int)HttpResultCode.RegisteredEmailExist, (await UpdateProfile(new { accountInfo = new { email = "daniel.tan@mail.example" } })).Code);
            Assert.Equal(0, (await UpdateProfile(new { accountInfo = new { email = "aina@mail.example" } })).Code);

            // The email is read back through the profile endpoint to prove it was kept, not only
            // accepted.
            Assert.True(await UserProfileData());
            Assert.Equal("aina@mail.example", profile.accountInfo.email);
        }

        [Fact]
        public async Task Personal_details_and_photo_update_and_remove()
        {
            await using var server = await StartServerAndLogin();

            // A first name of only a space and an unknown gender are each refused; any non-zero
            // code passes. The valid update then sets names, gender and an ISO date-time dob in
            // one request.
            Assert.NotEqual(0, (await UpdateProfile(new { personalInfo = new { firstName = " " } })).Code);
            Assert.NotEqual(0, (await UpdateProfile(new { personalInfo = new { gender = "Other" } })).Code);
            Assert.Equal(0, (await UpdateProfile(new { personalInfo = new { firstName = "Nur", lastName = "Aina", gender = "Female", dob = "1991-02-03T00:00:00" } })).Code);
            Assert.Equal(0, (await UpdateProfile(new { personalInfo = new { photoFile = "1-photo.jpg" } })).Code);

            Assert.True(await UserProfileData());
            Assert.Equal("Nur", profile.personalInfo.firstName);
            Assert.Equal("1-photo.jpg", profile.personalInfo.photoFile);

            // An empty photoFile removes the photo: the profile then reports null, not an empty
            // string.
            Assert.Equal(0, (await UpdateProfile(new { personalInfo = new { photoFile = "" } })).Code);
            Assert.True(await UserProfileData());
            Assert.Null(profile.personalInfo.photoFile);
        }

        [Fact]
        public async Task The_upload_queue_waits_for_the_bucket_ends_its_run_on_a_failed_file_and_runs_later_batches()
        {
            await using var server = await StartServerAndLogin();
            // The server's State comes from its service container so the test can empty and refill
            // the buckets.
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            // GetTempFileName creates an empty file; the next line gives the uploader some content
            // to read.
            string photo = Path.GetTempFileName();
            File.WriteAllText(photo, "photo");
            int uploaded = 0;
            // Builds a fresh one-file batch on each call, all with the same name and folder; each
            // completed batch's callback adds one to uploaded, which the assertions read.
            S3Uploads Batch(string path) => new S3Uploads { s3Files = { new S3File("queued.jpg", TTHttp.S3_USERPHOTO_FOLDER, path) }, uploadedHandler = () => uploaded++ };

            // An upload asked for at once waits for the bucket the uploader creates on first use.
            lock (state.Gate)
                state.Buckets.Clear();
            Assert.True(await AWSUploader.Instance.UploadFile(new S3File("first.jpg", TTHttp.S3_USERPHOTO_FOLDER, photo)));

            // A refused file ends the run; starting again uploads it and runs the batch's callback.
            lock (state.Gate)
                state.Buckets.Clear();
            AWSUploader.Instance.AddToUploadQueue(Batch(photo));
            AWSUploader.Instance.StartUploadQueue();
            // UploadQueueEnds waits only for the run to stop, whether it succeeded or not.
            await UploadQueueEnds();
            // The refused batch's callback didn't run, yet the batch stays queued: after the
            // bucket is added, a restart uploads it without queuing it again.
            Assert.Equal(0, uploaded);
            lock (state.Gate)
                state.Buckets.Add("parking-files");
            AWSUploader.Instance.StartUploadQueue();
            await UploadQueueEnds();
            Assert.Equal(1, uploaded);

            // A file missing on the phone ends the run too, and a batch queued after runs.
            var missing = Batch(photo + ".gone");
            AWSUploader.Instance.AddToUploadQueue(missing);
            AWSUploader.Instance.StartUploadQueue();
            await UploadQueueEnds();
            // The failed batch is taken out by hand; left queued, it would be met first on the
            // next run and end it before the new batch.
            AWSUploader.Instance.RemoveFromUploadQueue(missing);
            AWSUploader.Instance.AddToUploadQueue(Batch(photo));
            AWSUploader.Instance.StartUploadQueue();
            await UploadQueueEnds();
            // Only the batch queued after the removal counted, bringing the total to two.
            Assert.Equal(2, uploaded);
        }

        /// <summary>
        /// Polls IsUploading every 100 ms up to 100 times, about ten seconds, and fails the test if
        /// the queue is still running after that.
        /// </summary>
        static async Task UploadQueueEnds()
        {
            for (int i = 0; i < 100 && AWSUploader.Instance.IsUploading; i++)
                await Task.Delay(100);
            Assert.False(AWSUploader.Instance.IsUploading);
        }

        [Fact]
        public async Task Vehicles_are_added_changed_and_deleted_with_unique_plates()
        {
            await using var server = await StartServerAndLogin();

            // A new vehicle (id 0) with the seeded plate in lower case is refused, so plates are
            // compared regardless of case.
            var duplicate = new VehiclePOSTObj
            {
                vehicleInfo = new VehicleListPOSTObj
                {
                    vehicleInfo = new List<UserVehicleInfoPOSTObj> { new UserVehicleInfoPOSTObj { id = 0, registrationNumber = "wxy1234", type = "1" } },
                    deletedVehicleIds = new List<int>()
                }
            };
            Assert.NotEqual(0, (await UpdateProfile(duplicate)).Code);

            // One request re-adds the same plate while deleting vehicle 1, which holds it, and is
            // accepted, so the deletion counts before the plate check. Plates come back
            // upper-cased, e.g. "bcd 77" as "BCD 77".
            var edit = new VehiclePOSTObj
            {
                vehicleInfo = new VehicleListPOSTObj
                {
                    vehicleInfo = new List<UserVehicleInfoPOSTObj>
                    {
                        new UserVehicleInfoPOSTObj { id = 0, description = "Bike", registrationNumber = "wxy1234", type = "2" },
                        new UserVehicleInfoPOSTObj { id = 0, description = "", registrationNumber = "bcd 77", type = "1" }
                    },
                    deletedVehicleIds = new List<int> { 1 }
                }
            };
            Assert.Equal(0, (await UpdateProfile(edit)).Code);

            Assert.True(await UserProfileData());
            // Sorting keeps the check independent of the order in which the server lists vehicles.
            Assert.Equal(new[] { "BCD 77", "WXY1234" }, profile.vehicleInfo.Select(v => v.registrationNumber).OrderBy(p => p));
            Assert.DoesNotContain(profile.vehicleInfo, v => v.id == 1);

            // Another user's vehicle cannot be deleted.
            var foreign = new VehiclePOSTObj { vehicleInfo = new VehicleListPOSTObj { vehicleInfo = new List<UserVehicleInfoPOSTObj>(), deletedVehicleIds = new List<int> { 2 } } };
            Assert.NotEqual(0, (await UpdateProfile(foreign)).Code);
        }

        [Fact]
        public async Task Notifications_load_newest_first_and_are_marked_viewed_and_deleted()
        {
            await using var server = await StartServerAndLogin();
            var model = NotificationModel.Instance;

            // The seeded user has three notifications, listed as ids 1, 2, 3, the first not yet
            // viewed.
            Assert.True(await model.loadNotifications(0));
            Assert.Equal(new[] { 1, 2, 3 }, model.NotificationList.Select(n => n.notificationId));
            Assert.Null(model.NotificationList[0].viewDate);

            // The next page starts after the 50th; there is none.
            Assert.True(await model.loadNotifications(50));
            // An empty later page leaves the three loaded items in place; a load from 0, as at the
            // end, replaces the list.
            Assert.Equal(3, model.NotificationList.Count);

            // Both calls send a JSON array of notification ids as body: id 1 is marked viewed and
            // id 3 deleted.
            var viewed = await TTHttp.Instance.PUT(TTHttpURL.urlNotifcationUpdateViewed, isCheckToken: true, body: "[1]");
            Assert.Equal(0, viewed.Code);
            var deleted = await TTHttp.Instance.Delete(TTHttpURL.urlNotificationDelete, "[3]", isCheckToken: true);
            Assert.Equal(0, deleted.Code);

            Assert.True(await model.loadNotifications(0));
            Assert.Equal(new[] { 1, 2 }, model.NotificationList.Select(n => n.notificationId));
            Assert.NotNull(model.NotificationList[0].viewDate);
        }

        [Fact]
        public void The_bell_turns_unread_on_a_push_and_read_when_the_list_is_opened()
        {
            // Runs without a server; setting IsNotificationViewed first gives a known start
            // whatever earlier tests left in the shared model.
            var model = NotificationModel.Instance;
            model.IsNotificationViewed = true;
            Assert.False(model.HasUnreadNotification);

            // Any new push data turns the bell unread until the list is marked viewed again.
            model.LatestPushData = new NotificationPushObjv2 { title = "New bill", NotificationType = "1", NotificationId = "9", EntityTableId = "1" };
            Assert.True(model.HasUnreadNotification);

            model.IsNotificationViewed = true;
            Assert.False(model.HasUnreadNotification);
        }

        [Fact]
        public void Only_bills_and_pass_applications_open_a_detail_page()
        {
            var shown = new List<int>();
            // A fresh object as subscriber key, so the Unsubscribe in finally removes only this
            // test's handler.
            object subscriber = new object();
            MessagingCenter.Subscribe<NotificationModel, NotificationObjv2>(subscriber, Constants.APP_NOTIFICATION_APPLICATIONDETAIL, (m, item) => shown.Add(item.notificationType));
            try
            {
                // Types 1, 2, 3 and 6 publish the detail message and 7 and 0 don't; the handler
                // records the type of each published item.
                foreach (int type in new[] { 1, 2, 3, 6, 7, 0 })
                {
                    NotificationModel.Instance.ShowDetailPage(new NotificationObjv2 { notificationType = type });
                }
                Assert.Equal(new[] { 1, 2, 3, 6 }, shown);
            }
            finally
            {
                MessagingCenter.Unsubscribe<NotificationModel, NotificationObjv2>(subscriber, Constants.APP_NOTIFICATION_APPLICATIONDETAIL);
            }
        }

        [Fact]
        public async Task A_language_the_server_holds_replaces_the_texts_and_one_it_lacks_keeps_English()
        {
            await using var server = await StartServerAndLogin();
            // The finally switches back to en-gb even when an assertion fails, since
            // ResourceLoader is static and later tests expect English texts.
            try
            {
                Assert.Equal("Tetapan", await TextIn("ms-my", "settings"));
                // AllCapsInstance gives the upper-case form of the downloaded Malay text.
                Assert.Equal("LOG KELUAR", ResourceLoader.AllCapsInstance["logout"]);
                Assert.Equal("Password", ResourceLoader.Instance["password"]);   // not in the download
                // The server holds no Thai, so texts fall back to English; switching back to Malay
                // then restores the Malay text.
                Assert.Equal("Settings", await TextIn("th-th", "settings"));
                Assert.Equal("Tetapan", await TextIn("ms-my", "settings"));
            }
            finally
            {
                Assert.Equal("Settings", await TextIn("en-gb", "settings"));
            }
        }

        /// <summary>The key's text once the app has switched to the language (the switch runs on its own).</summary>
        static async Task<string> TextIn(string code, string key)
        {
            // The language is set before UpdateLanguage runs, and the snapshot taken first lets
            // the loop see when the switch has landed. It polls up to 20 times at 100 ms; if the
            // text never changes, as when both languages give the same text, it returns the
            // unchanged text after about two seconds.
            SettingInfo.Language = code;
            string before = ResourceLoader.Instance[key];
            LanguageHelper.UpdateLanguage();
            for (int i = 0; i < 20 && ResourceLoader.Instance[key] == before; i++)
                await Task.Delay(100);
            return ResourceLoader.Instance[key];
        }

        [Fact]
        public async Task The_support_offices_are_listed_with_their_mail_and_none_gives_an_empty_list()
        {
            await using var server = await StartServerAndLogin();
            var service = new ContactParkingOfficeService();

            // The two offices come back in this order with their mail addresses.
            var offices = await service.GetCompanySitesSupportList();
            Assert.Equal(new[] { "office@centraltower.example", "parking@riversidemall.example" }, offices.Select(o => o.companySiteEmail));

            var state = server.Services.GetRequiredService<ParkingServer.State>();
            lock (state.Gate)
                state.SupportOffices.Clear();
            // With no offices the service returns an empty list, not null; Assert.Empty would
            // throw on null.
            Assert.Empty(await service.GetCompanySitesSupportList());
        }

        [Fact]
        public async Task A_deleted_account_loses_its_session_and_cannot_log_in()
        {
            await using var server = await StartServerAndLogin();
            // Deleting through the server state also ends the session the login opened: the next
            // profile request reports an invalid token.
            server.Services.GetRequiredService<ParkingServer.State>().DeleteAccount(SeededPhone);

            Assert.Equal((int)HttpResultCode.InvalidToken, (await TTHttp.Instance.GET(TTHttpURL.urlGetProfile)).Code);
            Assert.False(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Parking123")));
        }

        /// <summary>
        /// Filled by UserProfileData and read by the assertions after it; xUnit makes a new
        /// instance per test, so it isn't shared between tests.
        /// </summary>
        UserProfileReturnObj profile;

        /// <summary>
        /// Sets profile to null and returns false when the server answers with a non-zero code, so
        /// callers assert the bool before reading profile.
        /// </summary>
        async Task<bool> UserProfileData()
        {
            var response = await TTHttp.Instance.GET(TTHttpURL.urlGetProfile);
            profile = response.Code == 0 ? JsonConvert.DeserializeObject<UserProfileReturnObj>(response.JsonData.ToString()) : null;
            return profile != null;
        }

        /// <summary>
        /// Serializes the body with Json.NET and sends it as a PUT with the token check on; the
        /// caller asserts the response code.
        /// </summary>
        static Task<HttpResponseObj> UpdateProfile(object body) =>
            TTHttp.Instance.PUT(TTHttpURL.urlUpdateProfile, true, JsonConvert.SerializeObject(body));

        internal static async Task<WebApplication> StartServerAndLogin()
        {
            // The server address and a new temporary device folder go into environment variables
            // before SettingInfo.Refresh is called and before the login, so each test gets its own
            // empty device folder.
            var (server, address) = await ParkingServer.Program.StartAsync();
            Environment.SetEnvironmentVariable("EVMEZA_SERVER", address);
            Environment.SetEnvironmentVariable("EVMEZA_DEVICE_DIR", Directory.CreateTempSubdirectory("evmeza-device-").FullName);
            SettingInfo.Refresh();
            Assert.True(await TTAuthentication.Instance.LoginAuth(SeededPhone, Md5("Parking123")));
            return server;
        }

        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes, always 32 characters; tests hash passwords this
        /// way before sending them or comparing stored ones.
        /// </summary>
        internal static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
