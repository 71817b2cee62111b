/*
 * Drives a phone session through text commands (tap, type, scan, location, page, gate on, widget,
 * wait) and asserts on the screen text each command returns. The tests cover the map pin,
 * season-pass entry from the unlock widget and exit at the gate, a casual QR entry with its fee
 * and failed payment, a free casual exit, renewal of an overdue paid parking, and a web payment
 * QR. The helpers log in, poll until expected text shows, and seed parkings or payments straight
 * into the server's state through phone.State, under the lock on phone.State.Gate. Each test
 * starts its own session and disposes it with await using.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace EvmeZa.Tests
{
    // The map and parking-session jobs as a user does them on the phone, from the app's start.
    // Nothing the app's menus reach opens the entry pages, so a season-pass car enters through the
    // unlock widget, and a casual car through the entry scanner the phone opens (`page`) at the car
    // park, with the gate's QR text that the server prints.
    public class ParkingJobTests
    {
        /// <summary>
        /// The same gate id goes into the "gate ... on" command and into the last field of the QR
        /// text, so the scanned code names the gate that is in range.
        /// </summary>
        const string EntryGate = "A4C1380F9E2B";
        const string ExitGate = "A4C1380F9E2C";

        /// <summary>
        /// Used for the season-pass holder, typed as a plain contact with no country picked. Log In
        /// is tapped before the fields are typed and again after them.
        /// </summary>
        static void LogIn(PhoneSession phone, string contact, string password)
        {
            phone.Do("tap Log In");
            phone.Do("type Contact=" + contact);
            phone.Do("type Password=" + password);
            phone.Do("tap Log In");
        }

        /// <summary>
        /// Logs in the casual account. Picking Singapore (+65) joins the country key to 91234567,
        /// giving 6591234567, the contact ParkingTests logs in with the same password.
        /// </summary>
        static void LogInCasual(PhoneSession phone)
        {
            phone.Do("tap Log In");
            phone.Do("type Contact=91234567");
            phone.Do("pick Country=Singapore (+65)");
            phone.Do("type Password=Secret456");
            phone.Do("tap Log In");
        }

        /// <summary>Does the command, then looks again (by the look command) until the screen shows
        /// what is expected, for up to 20 s.</summary>
        static string Until(PhoneSession phone, string command, string expected, string look = "screen")
        {
            // The first answer counts too, so a command whose own screen already shows the
            // expected text returns at once without polling.
            string seen = phone.Do(command);
            var deadline = DateTime.UtcNow.AddSeconds(20);
            // Gives up silently at the deadline and returns what it has, so the caller's
            // Assert.Contains is what fails.
            while (!seen.Contains(expected) && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(1000);
                // Appends each look instead of replacing it, so the text can match any screen seen
                // since the command. The caller gets all of them joined, about one look per second
                // and at most about 20.
                seen += phone.Do(look);
            }
            return seen;
        }

        /// <summary>Stands at the car park, opens the entry scanner and scans the gate's QR with the gate in range;
        /// returns the screen once the current parking shows.</summary>
        static string EnterByQR(PhoneSession phone, string position, string gate, string qrText)
        {
            // The position is set before the scanner page opens, and the gate is turned on before
            // the scan, so the location and gate-range checks both pass when the QR is read.
            phone.Do("location " + position);
            phone.Do("page ParkingScannerPage");
            phone.Do("gate " + gate + " on");
            // The QR is encrypted with the server's own Encrypt, the form a printed gate code
            // takes. "[Calculate]" marks the current parking page.
            string screen = Until(phone, "scan " + ParkingServer.ParkingEndpoints.Encrypt(qrText), "[Calculate]");
            // After that, waits in 0.5 s steps, at most 20 times (10 s), while the page still
            // shows "(busy)". From here only the latest screen is kept.
            for (int i = 0; i < 20 && screen.Contains("(busy)"); i++)
                screen = phone.Do("wait 0.5");
            return screen;
        }

        /// <summary>
        /// Stands at Central Tower's coordinates and scans its entry gate. In ParkingTests'
        /// reading, the QR names company 101, building 1, lot 11 and device 90011.
        /// </summary>
        static string EnterCentralTower(PhoneSession phone) =>
            EnterByQR(phone, "3.1478,101.6953", EntryGate, "PRK_101_1_11_90011_" + EntryGate);

        /// <summary>A parking at Central Tower lot 11 that began minutesAgo, made in the backend.</summary>
        static void Parked(PhoneSession phone, int userId, int minutesAgo, int seasonPassId = 0)
        {
            // The lock keeps the running server from reading the list while it changes. TimeIn is
            // local time in the server's text form, so a minutesAgo of 30 makes a parking 30
            // minutes old. A seasonPassId of 0 is what the entry fields send for a car without a
            // pass.
            lock (phone.State.Gate)
                phone.State.ParkingSessions.Add(new ParkingServer.ParkingSession
                {
                    Id = phone.State.NextParkingSessionId(),
                    UserId = userId,
                    LotId = 11,
                    EntranceId = 1,
                    SeasonPassId = seasonPassId,
                    TimeIn = DateTime.Now.AddMinutes(-minutesAgo).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                });
        }

        [Fact]
        public async Task The_map_shows_the_car_parks_and_a_pins_spaces_rate_and_directions()
        {
            await using var phone = await PhoneSession.StartAsync();
            LogIn(phone, "123456789", "Parking123");
            string map = phone.Do("tap Home");
            Assert.Contains("(pin) Central Tower Car Park", map);
            Assert.Contains("(pin) Riverside Mall Car Park", map);

            // User 2's parking in lot 11 is added before the pin is opened, so the level line is
            // read with that car in the lot.
            Parked(phone, 2, 30);
            string pin = phone.Do("tap Central Tower Car Park");
            Assert.Contains("Central Tower Management", pin);
            Assert.Contains("Level B1 - 1/120", pin);
            Assert.Contains("(popup) ParkingRateView", phone.Do("tap Parking Rate"));
            phone.Do("back");
            // Get Direction opens a geo: URI at the car park's coordinates, the same point
            // EnterCentralTower stands at.
            Assert.Contains("(opened) open geo:0,0?q=3.1478,101.6953", phone.Do("tap Get Direction"));
        }

        [Fact]
        public async Task A_season_pass_gate_put_in_range_opens_from_the_widget_and_the_entry_shows_as_current_parking()
        {
            await using var phone = await PhoneSession.StartAsync();
            LogIn(phone, "123456789", "Parking123");
            // Adding the widget and setting it up, then picking the car park while the widget is
            // polled, brings the pass's entry gate into the widget's list.
            phone.Do("widget add");
            phone.Do("widget tap Set up");
            Assert.Contains("- B1 Entry", Until(phone, "tap Central Tower Car Park", "- B1 Entry", "widget show"));
            phone.Do("gate " + EntryGate + " on");
            // The gate must be in range before the tap. After opening it, the widget switches to
            // offering B1 Exit, and the server records the entry under season pass 1001 for user
            // 1.
            Assert.Contains("(gate) gate " + EntryGate + " opened", Until(phone, "widget tap B1 Entry", "- B1 Exit", "widget show"));
            lock (phone.State.Gate)
                Assert.Equal(1001, phone.State.ActiveSession(1).SeasonPassId);

            phone.Do("back");
            // Reopening the app lands on the current parking page, which now offers Exit.
            string current = phone.Do("open");
            Assert.Contains("== CurrentParkingInfoPage ==", current);
            Assert.Contains("B1 Entry", current);
            Assert.Contains("[Exit]", current);
        }

        [Fact]
        public async Task A_season_pass_exit_needs_the_gate_in_range_and_closes_the_parking_into_history()
        {
            await using var phone = await PhoneSession.StartAsync();
            // Seeded before login, so the app finds an active season-pass parking of user 1 as it
            // starts.
            Parked(phone, 1, 60, seasonPassId: 1001);
            LogIn(phone, "123456789", "Parking123");
            Assert.Contains("B1 Exit", phone.Do("tap Exit"));
            // With no gate in range, the first try at B1 Exit fails and its popup must be closed.
            // Turning the exit gate on then lets the same tap succeed.
            Assert.Contains("Failed to open the gate. Please try again.", Until(phone, "tap B1 Exit", "Failed to open"));
            phone.Do("tap CloseButton");

            phone.Do("gate " + ExitGate + " on");
            Assert.Contains("Thank you. Have a safe journey!", Until(phone, "tap B1 Exit", "Thank you"));
            lock (phone.State.Gate)
                Assert.Null(phone.State.ActiveSession(1));
            phone.Do("tap LeftHeaderIcon");
            // History lists the car park with the date the parking began (60 minutes ago) in
            // dd/MM/yyyy form.
            Assert.Contains("- Central Tower Car Park | " + DateTime.Now.AddMinutes(-60).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), phone.Do("tap History"));
        }

        [Fact]
        public async Task A_casual_parking_entered_by_QR_at_the_car_park_is_charged_and_paying_ends_at_the_gateways_unpaid_answer()
        {
            await using var phone = await PhoneSession.StartAsync();
            LogInCasual(phone);
            // Riverside's position and gate. By the same field order, this QR names company 102,
            // building 2, lot 21 and device 90021.
            Assert.Contains("== CurrentParkingInfoPage ==", EnterByQR(phone, "3.1180,101.6770", "A4C1380F9E3A", "PRK_102_2_21_90021_A4C1380F9E3A"));

            string fee = Until(phone, "tap Calculate", "Total\n");
            // Riverside has no free minutes, so a parking only just begun already owes the 3.00
            // first hour.
            Assert.Contains("Total\n  RM 3.00", fee);     // Riverside's first hour, charged from its first minute
            // The test gateway never pays, so Pay Now reports an incomplete payment and returning
            // to the app reports failure. The session keeps status 0, the status it was entered
            // with.
            Assert.Contains("The payment was not completed.", phone.Do("tap Pay Now"));
            Assert.Contains("Payment failed. Please try again.", phone.Do("tap Return to the app"));
            lock (phone.State.Gate)
                Assert.Equal(0, phone.State.ActiveSession(2).Status);
        }

        [Fact]
        public async Task A_free_casual_parking_leaves_by_the_exit_gates_QR_into_history_and_a_wrong_QR_gets_the_pages_message()
        {
            await using var phone = await PhoneSession.StartAsync();
            LogInCasual(phone);
            Assert.Contains("B1 Entry", EnterCentralTower(phone));
            // Within Central Tower's 15 free minutes the total is zero, so the car may leave
            // without paying.
            Assert.Contains("RM 0.00", Until(phone, "tap Calculate", "Total\n"));

            phone.Do("tap Exit");
            // Any scanned text that does not read as a gate code gets the page's message. Exit is
            // then reopened for the real scan.
            Assert.Contains("This QR code is not valid. Please scan the QR code at the gate.", phone.Do("scan not a gate code"));
            phone.Do("tap CloseButton");
            phone.Do("tap Exit");
            phone.Do("gate " + ExitGate + " on");
            // The exit QR names device 90012 and the exit gate, which is turned on just before.
            string exitQR = "scan " + ParkingServer.ParkingEndpoints.Encrypt("PRK_101_1_11_90012_" + ExitGate);
            Assert.Contains("Thank you. Have a safe journey!", Until(phone, exitQR, "Thank you"));
            lock (phone.State.Gate)
                Assert.Equal(2, phone.State.ParkingSessions.Single(s => s.UserId == 2).Status);
            phone.Do("tap LeftHeaderIcon");
            // History is tapped again on each look until the closed parking shows, dated today in
            // yyyy/MM/dd form.
            Assert.Contains("- Central Tower Car Park | " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), Until(phone, "tap History", "Central Tower Car Park |", "tap History"));
        }

        [Fact]
        public async Task A_paid_parking_past_its_time_to_leave_starts_again_from_when_the_time_ran_out()
        {
            await using var phone = await PhoneSession.StartAsync();
            Parked(phone, 2, 120);
            // The payment covers 90 minutes of a 120-minute parking, and Central Tower's 90
            // minutes cost 4.00 + 2.00 = 6.00 plus 6% tax of 0.36, giving 6.36. Paid 30 minutes
            // ago, its 15 minutes to leave ran out 15 minutes ago.
            DateTime paidOn = DateTime.Now.AddMinutes(-30);
            lock (phone.State.Gate)
            {
                var paid = phone.State.ActiveSession(2);
                phone.State.ParkingPayments.Add(new ParkingServer.ParkingPayment
                {
                    InvoiceId = phone.State.NextParkingPaymentId(), Reference = "PK-TEST", SessionId = paid.Id, Amount = 6.36m,
                    DurationMinutes = 90, TaxAmount = 0.36m, Paid = true,
                    PaidOn = paidOn.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                });
            }
            LogInCasual(phone);
            string renewed = Until(phone, "screen", "[Calculate]");
            // The renewed parking's Time In is paidOn + 15 minutes. For example, if paid at 10:00,
            // the new parking shows 10:15.
            Assert.True(renewed.Contains("Time In\n  " + paidOn.AddMinutes(15).ToString("HH:mm", CultureInfo.InvariantCulture)), renewed);   // paid + 15 minutes to leave
            lock (phone.State.Gate)
            {
                // The seeded session was added first, so it is sessions[0]. It must now have
                // status 3, and the new active session must point back to it through
                // PrevSessionId.
                var sessions = phone.State.ParkingSessions.Where(s => s.UserId == 2).ToList();
                Assert.Equal(3, sessions[0].Status);
                Assert.Equal(sessions[0].Id, phone.State.ActiveSession(2).PrevSessionId);
            }
        }

        [Fact]
        public async Task A_web_payment_QR_scanned_at_the_exit_opens_its_payment_page()
        {
            await using var phone = await PhoneSession.StartAsync();
            // Reflection reads PhoneSession's private server field to learn the address it listens
            // on. The web payment QR is a plain URL at that address, not an encrypted gate code.
            var server = (WebApplication)typeof(PhoneSession).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone);
            LogInCasual(phone);
            EnterCentralTower(phone);
            phone.Do("tap Calculate");
            phone.Do("tap Exit");
            // Scanning the URL from the exit opens the page in a web view popup. Its text ends
            // with the gateway's incomplete-payment message, which is what the poll waits for.
            string page = Until(phone, "scan " + server.Urls.First() + "/web/Payment/LPR-4417", "The payment was not completed.");
            Assert.Contains("(popup) WebViewPopupPage", page);
            Assert.Contains("Parking payment LPR-4417.", page);
        }
    }
}
