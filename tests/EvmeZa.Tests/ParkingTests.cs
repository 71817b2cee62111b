/*
 * Checks the server's parking rules and the app's parking helpers against an in-process
 * ParkingServer. StartServerAndPhone starts the server, points the app's settings at it and gives
 * it a fresh device folder. The tests then log in through TTAuthentication and call the endpoints
 * through TTHttp, using the Enter, Fee, Exit and Verify helpers. To build each case, a test
 * reaches into ParkingServer.State from the server's services under the lock on State.Gate: it
 * moves a TimeIn, marks an invoice paid, or turns off or expires a pass. The later tests call the
 * app side directly: QR decryption, the BLE busy answer, CheckLotAccess, CheckSPGateUsable and the
 * unlock widget's gate choice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// The rules a parking session rests on: the fee from the lot's rate and the time parked, who
    /// may leave (paid or free), which season pass opens which gates, and the gate QR's cipher.
    /// </summary>
    public class ParkingTests
    {
        // Seeded car parks: lot 11 (Central Tower, 15 free minutes, 4.00 first hour, 2.00 an hour
        // after, 30.00 a day, 6% tax; entry gate 1, exit gate 2) and lot 21 (Riverside, no free
        // minutes, 3.00 first hour, 1.50 an hour after, 20.00 a day, no tax; gates 3 and 4).
        const string PassHolder = "60123456789";
        /// <summary>
        /// The casual account's contact is written with its country code. Both accounts log in with
        /// the MD5 of their password, not the password itself.
        /// </summary>
        const string Casual = "6591234567";

        [Fact]
        public async Task The_fee_follows_the_lots_rate_and_the_minutes_parked()
        {
            await using var server = await StartServerAndPhone();
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            Assert.True(await TTAuthentication.Instance.LoginAuth(Casual, Md5("Secret456")));

            // Gate 3 is Riverside's entrance. At 91 minutes: the first hour is 3.00, plus one
            // further hour begun at 1.50, giving 4.50.
            int riverside = await Enter(3, DateTime.Now.AddMinutes(-91));
            Assert.Equal(4.5, (await Fee(riverside))["netPay"].Value<double>());          // first hour + 1 hour begun

            SetTimeIn(state, riverside, DateTime.Now.AddHours(-20));
            // At 20 hours, 3.00 + 19 × 1.50 = 31.50, which is held to the day's 20.00.
            Assert.Equal(20.0, (await Fee(riverside))["netPay"].Value<double>());         // capped at the day's maximum

            SetTimeIn(state, riverside, DateTime.Now.AddHours(-30));
            // At 30 hours, the first day costs its 20.00. The remaining 6 hours begin a new day,
            // charged 3.00 + 5 × 1.50 = 10.50, for 30.50 in all.
            Assert.Equal(20.0 + 3.0 + 1.5 * 5, (await Fee(riverside))["netPay"].Value<double>()); // a second day begun

            Assert.True(await Exit(riverside, 4) == (int)HttpResultCode.InvalidRequest);  // unpaid
            // The session is closed directly in state because a user may hold only one session at
            // a time. While it stays open, the Central Tower entry below would be refused.
            lock (state.Gate)
                state.ParkingSessions.Single(s => s.Id == riverside).Status = 2;

            int central = await Enter(1, DateTime.Now.AddMinutes(-10));
            JObject free = await Fee(central);
            Assert.Equal(0.0, free["netPay"].Value<double>());                             // within the free minutes

            SetTimeIn(state, central, DateTime.Now.AddMinutes(-130));
            JObject taxed = await Fee(central);
            // At 130 minutes: the first hour is 4.00, and the 70 minutes after it begin 2 hours at
            // 2.00, giving 8.00. The free minutes are not taken off. Tax is 6% of 8.00 = 0.48, so
            // the net is 8.48.
            Assert.Equal(8.0, taxed["totalPay"].Value<double>());                          // 4.00 + 2 hours begun
            Assert.Equal(0.48, taxed["taxAmount"].Value<double>());
            Assert.Equal(8.48, taxed["netPay"].Value<double>());
        }

        [Fact]
        public async Task A_casual_car_leaves_free_or_paid_and_the_exit_closes_the_session()
        {
            await using var server = await StartServerAndPhone();
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            Assert.True(await TTAuthentication.Instance.LoginAuth(Casual, Md5("Secret456")));

            int free = await Enter(1, DateTime.Now.AddMinutes(-5));
            // A second entry while the first is open is refused with RecordExist.
            Assert.Equal((int)HttpResultCode.RecordExist, await EnterCode(1, DateTime.Now));  // one session at a time
            Assert.Equal((int)HttpResultCode.InvalidRequest, await Exit(free, 1));           // an entrance is no exit
            Assert.Equal((int)HttpResultCode.InvalidRequest, await Exit(free, 4));           // another car park's exit
            // Only gate 2, Central Tower's exit, lets the free car out, after which the user has
            // no active parking.
            Assert.Equal(0, await Exit(free, 2));
            Assert.Equal((int)HttpResultCode.NoRecordFound, (await TTHttp.Instance.GET(TTHttpURL.urlActiveParking)).Code);

            // 75 minutes at Central Tower comes to 4.00 + 2.00 = 6.00, plus 0.36 tax, giving 6.36.
            // That is the total posted for payment.
            int paid = await Enter(1, DateTime.Now.AddMinutes(-75));
            var payment = await TTHttp.Instance.POST(TTHttpURL.urlGetPaymentData,
                new Dictionary<string, string> { { "id", $"{paid}" }, { "total", "6.36" } });
            Assert.Equal(0, payment.Code);
            Assert.Contains("/gateway/pay?ref=", (string)((JObject)payment.JsonData)["url"]);
            // Verify is true only once the server sees the invoice paid, and the test gateway
            // never pays it. The exit is refused until then.
            Assert.False(await Verify(paid));                                                  // the gateway never pays
            Assert.Equal((int)HttpResultCode.InvalidRequest, await Exit(paid, 2));

            lock (state.Gate)
            {
                // Marking the invoice paid in state stands for the gateway's success. After that,
                // Verify passes, the active parking reads Paid, and asking for the fee again
                // answers PaymentExisted.
                var invoice = state.ParkingPayments.Single(p => p.SessionId == paid);
                invoice.Paid = true;
                invoice.PaidOn = TTDateTime.ConvertToAPIStr(DateTime.Now);
            }
            Assert.True(await Verify(paid));
            var active = await TTHttp.Instance.GET(TTHttpURL.urlActiveParking);
            Assert.Equal((int)ParkingEntryStatus.Paid, (int)((JObject)active.JsonData)["parkingEntryStatus"]);
            Assert.Equal((int)HttpResultCode.PaymentExisted, (await Fee(paid, expectSuccess: false)).Value<int>("code"));

            Assert.Equal(0, await Exit(paid, 2));
            lock (state.Gate)
                Assert.Equal((int)ParkingEntryStatus.Completed, state.ParkingSessions.Single(s => s.Id == paid).Status);
        }

        [Fact]
        public async Task A_season_pass_opens_only_its_holders_lot_while_valid()
        {
            await using var server = await StartServerAndPhone();
            var state = server.Services.GetRequiredService<ParkingServer.State>();

            Assert.True(await TTAuthentication.Instance.LoginAuth(Casual, Md5("Secret456")));
            // A user without a pass gets no season-pass gates and cannot enter under pass 1001.
            // The logout comes before switching accounts.
            Assert.Empty((JArray)(await TTHttp.Instance.GET(TTHttpURL.urlGetSeasonPassGate)).JsonData);
            Assert.Equal((int)HttpResultCode.InvalidRequest, await EnterCode(1, DateTime.Now, seasonPassId: 1001));  // not the holder
            await TTAuthentication.Instance.LogoutUser();

            Assert.True(await TTAuthentication.Instance.LoginAuth(PassHolder, Md5("Parking123")));
            var gates = (JArray)(await TTHttp.Instance.GET(TTHttpURL.urlGetSeasonPassGate)).JsonData;
            // The holder's pass opens exactly one lot, lot 11, so an entry at gate 3 (Riverside)
            // under it is refused.
            Assert.Equal(11, (int)gates.Single()["parkingLotId"]);
            Assert.Equal(1001, (int)gates.Single()["userSeasonPass"]["seasonPassId"]);

            Assert.Equal((int)HttpResultCode.InvalidRequest, await EnterCode(3, DateTime.Now, seasonPassId: 1001));  // another lot

            lock (state.Gate)
                state.GatePasses.Single(p => p.SeasonPassId == 1001).IsBleAccess = 0;
            Assert.Equal((int)HttpResultCode.InvalidRequest, await EnterCode(1, DateTime.Now, seasonPassId: 1001));

            lock (state.Gate)
            {
                var pass = state.GatePasses.Single(p => p.SeasonPassId == 1001);
                pass.IsBleAccess = 1;
                // The expiry is written in ISO form without an offset, one day before now in UTC.
                pass.ExpiredDate = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss");
            }
            Assert.Equal((int)HttpResultCode.InvalidRequest, await EnterCode(1, DateTime.Now, seasonPassId: 1001));

            lock (state.Gate)
                state.GatePasses.Single(p => p.SeasonPassId == 1001).ExpiredDate = DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-ddTHH:mm:ss");
            int parked = await Enter(1, DateTime.Now.AddHours(-5), seasonPassId: 1001);
            var active = await TTHttp.Instance.GET(TTHttpURL.urlActiveParking);
            // An entry under a valid pass is rated as SeasonPass, owes nothing after 5 hours, and
            // exits at gate 2 without a payment.
            Assert.Equal((int)ParkingRateType.SeasonPass, (int)((JObject)active.JsonData)["parkingRateType"]);
            Assert.Equal(0.0, (await Fee(parked))["netPay"].Value<double>());
            Assert.Equal(0, await Exit(parked, 2));                                           // a pass holder leaves without paying
        }

        [Fact]
        public void A_gate_QR_printed_by_the_server_reads_back_as_its_car_park_and_gate()
        {
            string qr = ParkingServer.ParkingEndpoints.Encrypt("PRK_101_1_11_90011_A4C1380F9E2B");

            // The decrypted text carries NUL padding, which is stripped before ParkingQRObj splits
            // it into company, building, lot, device serial and MAC. WelbeRixDecrypt must give the
            // same text from the same code.
            string text = TTEncryption.Instance.TimeTecDecrypt(qr).Replace("\0", string.Empty);
            var gate = new ParkingQRObj(text);
            Assert.Equal(101, gate.CompanyId);
            Assert.Equal(1, gate.BuildingId);
            Assert.Equal(11, gate.ParkingLotId);
            Assert.Equal(90011, gate.DeviceSerialNo);
            Assert.Equal("A4C1380F9E2B", gate.MacAddress);
            Assert.Equal(text, TTEncryption.Instance.WelbeRixDecrypt(qr).Replace("\0", string.Empty));

            // Text that is not an encrypted code makes WelbeRixDecrypt throw.
            Assert.ThrowsAny<Exception>(() => TTEncryption.Instance.WelbeRixDecrypt("not a gate code"));
        }

        [Fact]
        public async Task An_unlock_asked_while_one_is_starting_is_answered_busy_and_the_first_still_reports()
        {
            var first = new TaskCompletionSource<ConnectStatus>();
            var second = new List<ConnectStatus>();
            // Both unlocks target the same device. The second is asked before the first has
            // finished starting.
            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.GlobalSiTek, "A4:C1:38:0F:9E:2B", (_, status) => first.TrySetResult(status), true);
            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.GlobalSiTek, "A4:C1:38:0F:9E:2B", (_, status) => second.Add(status), true);

            // Checked right after the call with no await, so the busy answer arrives
            // synchronously.
            Assert.Equal(new[] { ConnectStatus.bleBusy }, second);
            // The first unlock still reports a status, once its scan ends with no gate in range.
            // It gets 30 s to do so.
            await first.Task.WaitAsync(TimeSpan.FromSeconds(30));   // no gate in range: the scan times out
        }

        [Fact]
        public async Task An_entry_by_QR_is_refused_for_the_first_access_rule_it_breaks()
        {
            await using var server = await StartServerAndPhone();
            Assert.True(await TTAuthentication.Instance.LoginAuth(PassHolder, Md5("Parking123")));
            var found = await TTHttp.Instance.GET(TTHttpURL.urlSearchParkingLotByLocation + "?buildingId=1&companyId=101&parkingLotId=11", true);
            // Deserializes a fresh copy on each call, so a change made for one case does not carry
            // into the next.
            ParkingLotAccessObj Lot() => JsonConvert.DeserializeObject<ParkingLotAccessObj>(found.JsonData.ToString());
            // A point a little off the Central Tower coordinates, near enough to pass the distance
            // check. Riverside's point is far enough to fail it.
            var atGate = new Location(3.1479, 101.6954);
            var atRiverside = new Location(3.1180, 101.6770);
            DateTime now = DateTime.UtcNow;

            Assert.Equal(ParkingLotErrorStatus.none, TTParkingLotHelper.CheckLotAccess(Lot(), 90011, atGate, now));
            // Device 90021 is Riverside's entrance, so it is no entrance of lot 11.
            Assert.Equal(ParkingLotErrorStatus.wrongEntrance, TTParkingLotHelper.CheckLotAccess(Lot(), 90021, atGate, now));  // Riverside's entrance
            Assert.Equal(ParkingLotErrorStatus.GPSoff, TTParkingLotHelper.CheckLotAccess(Lot(), 90011, null, now));
            Assert.Equal(ParkingLotErrorStatus.tooFar, TTParkingLotHelper.CheckLotAccess(Lot(), 90011, atRiverside, now));

            var bleOff = Lot();
            bleOff.userSeasonPass.isBleAccess = 0;
            Assert.Equal(ParkingLotErrorStatus.SeasonPassInactive, TTParkingLotHelper.CheckLotAccess(bleOff, 90011, atGate, now));
            // The expiry is read as UTC, matching the UTC now passed in. One minute past it, the
            // pass counts as expired.
            var expiry = DateTime.Parse(Lot().userSeasonPass.expiredDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            Assert.Equal(ParkingLotErrorStatus.SeasonPassExpired, TTParkingLotHelper.CheckLotAccess(Lot(), 90011, atGate, expiry.AddMinutes(1)));
            var otherDays = Lot();
            // The pass's days are set to tomorrow's DayOfWeek and 7, so today is excluded. For
            // example, on a Tuesday (2) the setting is "3,7".
            otherDays.passRateSetting = new SPassRateSetting { effectiveOn = $"{((int)now.ToLocalTime().DayOfWeek + 1) % 7},7" };
            Assert.Equal(ParkingLotErrorStatus.invalidAccessTime, TTParkingLotHelper.CheckLotAccess(otherDays, 90011, atGate, now));

            var casual = Lot();
            casual.userSeasonPass = null;
            // Without a season pass, a casual car may enter. When the lot is marked
            // season-pass-only, the same car is refused.
            Assert.Equal(ParkingLotErrorStatus.none, TTParkingLotHelper.CheckLotAccess(casual, 90011, atGate, now));
            casual.isSeasonPassOnly = true;
            Assert.Equal(ParkingLotErrorStatus.SeasonPassOnly, TTParkingLotHelper.CheckLotAccess(casual, 90011, atGate, now));
        }

        [Fact]
        public async Task A_pass_opens_its_gates_until_it_expires_and_the_widget_offers_the_entrance_then_the_exit()
        {
            await using var server = await StartServerAndPhone();
            Assert.True(await TTAuthentication.Instance.LoginAuth(PassHolder, Md5("Parking123")));
            SPassLotGateData lot = (await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(true)).Single();
            var expiry = DateTime.Parse(lot.userSeasonPass.expiredDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            // One minute before expiry the gate is usable, and one minute after it is not.
            Assert.True(TTParkingLotHelper.Instance.CheckSPGateUsable(lot, expiry.AddMinutes(-1), true, true));
            Assert.False(TTParkingLotHelper.Instance.CheckSPGateUsable(lot, expiry.AddMinutes(1)));

            // When the pass runs only tomorrow, the day-slot check fails. With checkSlot false the
            // gate is usable again, until BLE access is turned off.
            lot.passRateSetting = new SPassRateSetting { effectiveOn = $"{((int)DateTime.Now.DayOfWeek + 1) % 7}" };
            Assert.False(TTParkingLotHelper.Instance.CheckSPGateUsable(lot, DateTime.Now));
            Assert.True(TTParkingLotHelper.Instance.CheckSPGateUsable(lot, DateTime.Now, checkSlot: false));
            lot.userSeasonPass.isBleAccess = 0;
            Assert.False(TTParkingLotHelper.Instance.CheckSPGateUsable(lot, DateTime.Now, checkSlot: false));

            try
            {
                // Before any entry, the widget offers the lot's entrance only.
                var shown = TTParkingLotHelper.Instance.GetUnlockWidgetData(11, 1001, out UnlockWidgetErrorStatus err);
                Assert.Equal(UnlockWidgetErrorStatus.Success, err);
                Assert.Equal("B1 Entry", shown.spGate.Single().device.name);

                // The gate data is read back from the device store so the entry is sent with the
                // stored building, pass and first channel. The building's current lot is set to
                // lot 11 first.
                SPassLotGateData stored = TTParkingLotHelper.Instance.GetLocalSPGateParkingLotData().Single();
                stored.building.currentParkingLot = stored.building.parkingLot.Single(l => l.parkingLotId == 11);
                var entering = new SelectedParkingData { ParkingBuilding = stored.building, UserSeasonPass = stored.userSeasonPass, sChannel = stored.channels[0] };
                Assert.True(await TransactionHelper.Instance.SendTxEntryLevel1(entering, 1));
                Assert.Equal((int)ParkingRateType.SeasonPass, TransactionHelper.Instance.CurrentParkingDetail.parkingRateType);

                // Once the entry is recorded as a season-pass parking, the widget offers the exit
                // instead.
                shown = TTParkingLotHelper.Instance.GetUnlockWidgetData(11, 1001, out err);
                Assert.Equal("B1 Exit", shown.spGate.Single().device.name);
            }
            finally
            {
                // TransactionHelper is a shared instance, so its current parking is reset even
                // when an assertion fails, keeping it out of later tests.
                TransactionHelper.Instance.Reset();
            }
        }

        /// <summary>
        /// Asserts the entry succeeded and returns the new session's id. EnterCode is for the
        /// refusals, where only the result code matters.
        /// </summary>
        static async Task<int> Enter(int gateId, DateTime timeIn, int seasonPassId = 0)
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlEntryTransaction, EntryFields(gateId, timeIn, seasonPassId));
            Assert.Equal(0, response.Code);
            return (int)((JObject)response.JsonData)["parkingEntriesId"];
        }

        static async Task<int> EnterCode(int gateId, DateTime timeIn, int seasonPassId = 0) =>
            (await TTHttp.Instance.POST(TTHttpURL.urlEntryTransaction, EntryFields(gateId, timeIn, seasonPassId))).Code;

        /// <summary>
        /// A seasonPassId of 0 enters a car without a pass. The time is sent in the API's text
        /// form.
        /// </summary>
        static Dictionary<string, string> EntryFields(int gateId, DateTime timeIn, int seasonPassId) => new Dictionary<string, string>
        {
            { "timeIn", TTDateTime.ConvertToAPIStr(timeIn) },
            { "entranceExitId", $"{gateId}" },
            { "seasonPassId", $"{seasonPassId}" },
            { "recordType", "0" },
        };

        /// <summary>
        /// The fee is priced up to now. When failure is expected, the result code is returned in a
        /// JObject under "code", so callers read it the same way as a success.
        /// </summary>
        static async Task<JObject> Fee(int parkingEntriesId, bool expectSuccess = true)
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlPayment, new Dictionary<string, string>
            {
                { "parkingEntriesId", $"{parkingEntriesId}" },
                { "exitTime", TTDateTime.ConvertToAPIStr(DateTime.Now) },
            });
            if (!expectSuccess)
                return new JObject { ["code"] = response.Code };
            Assert.Equal(0, response.Code);
            return (JObject)response.JsonData;
        }

        /// <summary>
        /// The exit is a PUT with a JSON body naming the session, the gate and now as the time out.
        /// Only the result code comes back.
        /// </summary>
        static async Task<int> Exit(int parkingEntriesId, int gateId)
        {
            string body = new JObject
            {
                ["id"] = parkingEntriesId,
                ["entranceExitId"] = gateId,
                ["timeOut"] = TTDateTime.ConvertToAPIStr(DateTime.Now),
            }.ToString();
            return (await TTHttp.Instance.PUT(TTHttpURL.urlExitTransaction, true, body)).Code;
        }

        static async Task<bool> Verify(int parkingEntriesId)
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlVerifyTransaction,
                new Dictionary<string, string> { { "id", $"{parkingEntriesId}" } });
            // Counts as paid only when the call succeeds and its data is exactly "0".
            return response.Code == 0 && response.JsonData.ToString() == "0";
        }

        static void SetTimeIn(ParkingServer.State state, int sessionId, DateTime timeIn)
        {
            // Rewriting TimeIn under the lock moves the parking's start, so the next Fee prices
            // the new span.
            lock (state.Gate)
                state.ParkingSessions.Single(s => s.Id == sessionId).TimeIn = TTDateTime.ConvertToAPIStr(timeIn);
        }

        static async Task<WebApplication> StartServerAndPhone()
        {
            // The environment variables are set before SettingInfo.Refresh so the app reads the
            // new server address and a new temporary device folder. Stored device data then starts
            // empty in each test.
            var (server, address) = await ParkingServer.Program.StartAsync();
            Environment.SetEnvironmentVariable("EVMEZA_SERVER", address);
            Environment.SetEnvironmentVariable("EVMEZA_DEVICE_DIR", Directory.CreateTempSubdirectory("evmeza-device-").FullName);
            SettingInfo.Refresh();
            return server;
        }

        /// <summary>
        /// Lowercase hex of the UTF-8 MD5, the form LoginAuth is given as the password.
        /// </summary>
        static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
