/*
 * Starts an in-process ParkingServer in each test, logs in through TTAuthentication and checks the
 * status and data that TTParkingLotHelper.GetUnlockWidgetData returns. Each status is reached
 * either by changing the server's seeded state under its Gate lock or by setting
 * TransactionHelper's current parking detail. StartServer must run first in every test: it points
 * the app at the new server and at a fresh device folder, reloads settings, then clears cached
 * transaction and lot data. Login then stores what the widget reads, so changes meant to affect
 * that stored data are made before logging in.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.General;
using EvmeZa.Object;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// What the unlock widget shows, from the season-pass lots the app stored after a login: why no
    /// gate can be shown (no login, no pass, no lot picked, the pass not opening its gates now, parked
    /// in another lot, no gate of the kind needed), else the entrances, or the exits once parked.
    /// </summary>
    public class WidgetTests
    {
        // Seeded: user 60123456789 holds pass 1001 for lot 11 (entrance "B1 Entry", exit "B1 Exit");
        // user 6591234567 holds no pass.
        const int Lot = 11;
        const int Pass = 1001;

        [Fact]
        public async Task The_widget_needs_a_login_a_pass_and_a_lot_picked_before_it_shows_the_entrances()
        {
            // "await using" disposes the server when the test ends, whether it passes or fails.
            await using var server = await StartServer();
            // With no login, the status is UserNotLogin even for a valid lot and pass.
            Assert.Equal(UnlockWidgetErrorStatus.UserNotLogin, Status(Lot, Pass));

            await Login("6591234567", "Secret456");
            Assert.Equal(UnlockWidgetErrorStatus.NoSeasonpass, Status(Lot, Pass));
            // Logs out so the next login starts without the previous user's session.
            await TTAuthentication.Instance.LogoutUser();

            await Login("60123456789", "Parking123");
            // Lot 0 and pass 0 mean nothing is picked. The status is still Success, but the data
            // asks for the setup button and lists no gates.
            var notPicked = TTParkingLotHelper.Instance.GetUnlockWidgetData(0, 0, out var status);
            Assert.Equal(UnlockWidgetErrorStatus.Success, status);
            Assert.True(notPicked.IsShowSetupButton);
            Assert.Empty(notPicked.spGate);

            var picked = TTParkingLotHelper.Instance.GetUnlockWidgetData(Lot, Pass, out status);
            Assert.Equal(UnlockWidgetErrorStatus.Success, status);
            Assert.Equal("Central Tower Car Park", picked.buildingName);
            // The user is not parked, so only the entrance is listed.
            Assert.Equal(new[] { "B1 Entry" }, picked.spGate.Select(g => g.device.name));
        }

        [Fact]
        public async Task Once_parked_the_widget_shows_the_exits_of_that_lot_only()
        {
            await using var server = await StartServer();
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            await Login("60123456789", "Parking123");
            try
            {
                // Marks the user as parked in lot 11, which switches the widget from entrances to
                // exits.
                TransactionHelper.Instance.CurrentParkingDetail = new UserParkingDataObj { parkingLotId = Lot };
                Assert.Equal(new[] { "B1 Exit" }, TTParkingLotHelper.Instance.GetUnlockWidgetData(Lot, Pass, out var status).spGate.Select(g => g.device.name));
                Assert.Equal(UnlockWidgetErrorStatus.Success, status);

                // The user is parked in lot 21 while the widget asks about lot 11, which gives
                // WrongParkingLot.
                TransactionHelper.Instance.CurrentParkingDetail = new UserParkingDataObj { parkingLotId = 21 };
                Assert.Equal(UnlockWidgetErrorStatus.WrongParkingLot, Status(Lot, Pass));

                // Removes every Type 2 gate from the lot's channels under the server's lock. In
                // this seed that takes away "B1 Exit", leaving a parked user with no gate.
                lock (state.Gate)
                    state.FindLot(Lot).Channels.ForEach(c => c.Gates.RemoveAll(g => g.Type == 2));
                // Fetches gate data from the server again after the change. GetUnlockWidgetData is
                // synchronous and works from stored data.
                await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(true);
                TransactionHelper.Instance.CurrentParkingDetail = new UserParkingDataObj { parkingLotId = Lot };
                Assert.Equal(UnlockWidgetErrorStatus.NoGate, Status(Lot, Pass));
            }
            finally
            {
                // The reset runs in finally so that a failed assertion does not leave a parking
                // detail behind for later tests.
                TransactionHelper.Instance.Reset();
            }
        }

        [Theory]
        [InlineData("no Bluetooth access")]
        [InlineData("expired")]
        [InlineData("not on today")]
        public async Task A_pass_that_does_not_open_its_gates_now_leaves_the_widget_inactive(string why)
        {
            await using var server = await StartServer();
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            // The pass is changed before login because login stores the season-pass lots the
            // widget reads.
            lock (state.Gate)
            {
                var pass = state.GatePasses.Single(p => p.SeasonPassId == Pass);
                // Each case breaks one condition. The first sets IsBleAccess to 0. The second sets
                // ExpiredDate one minute in the past in UTC. The third leaves EffectiveOn holding
                // only tomorrow's weekday number, for example "2" when run on a Monday, since
                // Sunday is 0.
                if (why == "no Bluetooth access")
                    pass.IsBleAccess = 0;
                else if (why == "expired")
                    pass.ExpiredDate = DateTime.UtcNow.AddMinutes(-1).ToString("yyyy-MM-ddTHH:mm:ss");
                else
                    pass.EffectiveOn = ((int)DateTime.Now.AddDays(1).DayOfWeek).ToString();
            }
            await Login("60123456789", "Parking123");
            Assert.Equal(UnlockWidgetErrorStatus.SeasonPassInactive, Status(Lot, Pass));
        }

        /// <summary>
        /// Discards the widget data and returns only its status.
        /// </summary>
        static UnlockWidgetErrorStatus Status(int lot, int pass)
        {
            TTParkingLotHelper.Instance.GetUnlockWidgetData(lot, pass, out var status);
            return status;
        }

        /// <summary>Logs in as the app's login page does: the active parking and the season-pass lots are stored after.</summary>
        static async Task Login(string user, string password)
        {
            // The password is MD5-hashed before it is passed on, and the login must succeed for
            // the test to go on.
            Assert.True(await TTAuthentication.Instance.LoginAuth(user, CommonService.MD5Hash(password)));
            await TransactionHelper.Instance.UpdateActiveParkingInfo();
        }

        static async Task<WebApplication> StartServer()
        {
            // Returns the running app together with the address it listens on.
            var (server, address) = await ParkingServer.Program.StartAsync();
            Environment.SetEnvironmentVariable("EVMEZA_SERVER", address);
            // Each start gets a new temp folder.
            Environment.SetEnvironmentVariable("EVMEZA_DEVICE_DIR", Directory.CreateTempSubdirectory("evmeza-device-").FullName);
            // The settings are reloaded only after both environment variables are set, so they
            // pick up the new server and folder. The caches are cleared after that.
            SettingInfo.Refresh();
            TransactionHelper.Instance.RefreshData(false);
            TTParkingLotHelper.Instance.ClearParkingLotData();
            return server;
        }
    }
}
