/*
 * Drives a simulated phone through text commands ("tap", "type", "hold", "push", "widget", "link"
 * and others). Each command returns the screen as text, and the tests check that text together
 * with the server state the session exposes. SignedIn logs in user 1 through the login screen.
 * Until repeats a screen read while the app finishes async work. Seeded reads a notification
 * record under the state's Gate lock. Every test disposes its session, so each starts from a
 * freshly seeded server.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The notification, push, widget and deep-link jobs as a user does them on the phone, from the app's start.
    public class NotificationJobTests
    {
        static async Task<PhoneSession> SignedIn()
        {
            // The session starts with the app freshly opened and logged out.
            var phone = await PhoneSession.StartAsync();
            phone.Do("tap Log In");
            phone.Do("type Contact=123456789");
            phone.Do("type Password=Parking123");
            // The second tap of Log In submits the form. The Season Pass tab label in the returned
            // screen shows that the login reached the main tabs.
            Assert.Contains("*Season Pass*", phone.Do("tap Log In"));
            return phone;
        }

        /// <summary>The screen after the command, looked at again while the app is still at work (up to a few seconds) until it shows the text.</summary>
        static string Until(PhoneSession phone, string command, string text, string again = "screen")
        {
            var screen = phone.Do(command);
            // At most 8 further reads are made. If the text never appears, the last screen is
            // returned anyway, so the caller's assertion fails with that screen in its message.
            for (int i = 0; i < 8 && !screen.Contains(text); i++)
                screen = phone.Do(again);
            return screen;
        }

        static ParkingServer.UserNotification Seeded(PhoneSession phone, string title)
        {
            // Single throws unless exactly one notification of user 1 has this title, so the
            // seeded titles must be unique per user.
            lock (phone.State.Gate)
                return phone.State.Notifications.Single(n => n.UserId == 1 && n.Title == title);
        }

        [Fact]
        public async Task The_bell_lists_the_notifications_a_tap_marks_one_viewed_and_a_long_press_deletes_it()
        {
            await using var phone = await SignedIn();
            phone.Do("tap More");
            // The bell is tapped by its image file name. The list is awaited until the seeded
            // maintenance notice appears.
            var list = Until(phone, "tap fenlalor_icon_notification_white_off.png", "- Maintenance");
            Assert.Contains("(popup) NotificationPage", list);
            Assert.Contains("- Maintenance | Central Tower Car Park level B1 is closed", list);

            phone.Do("tap Maintenance");
            // A tap records a view date on the server's record.
            Assert.NotNull(Seeded(phone, "Maintenance").ViewDate);

            Assert.Contains("DELETE", Until(phone, "hold Maintenance", "DELETE"));
            phone.Do("tap DELETE");
            // Waiting for the "New bill" entry makes sure the list has been redrawn before
            // checking that the deleted entry is gone.
            Assert.DoesNotContain("Maintenance", Until(phone, "screen", "- New bill"));
            // The record is flagged as deleted rather than removed, since Seeded still finds it.
            Assert.True(Seeded(phone, "Maintenance").IsDeleted);
        }

        [Fact]
        public async Task A_notification_about_an_approval_or_a_bill_opens_the_pass_or_bill_it_is_about()
        {
            await using var phone = await SignedIn();
            phone.Do("tap More");
            Until(phone, "tap fenlalor_icon_notification_white_off.png", "- Application approved");
            phone.Do("tap Application approved");
            phone.Do("wait 2");
            // The popup has closed once a page header (marked by "==") shows without it.
            Assert.DoesNotContain("(popup) NotificationPage", Until(phone, "screen", "=="));
            // Both the tab page and the season-pass page answer the tap; the pass's detail is put on the
            // season-pass tab whichever of them shows it.
            var detail = Until(phone, "tap Season Pass", "PARKING BAY ID");
            Assert.Contains("== SeasonPassDetailPage ==", detail);
            Assert.Contains("Central Tower Car Park", detail);

            phone.Do("tap More");
            Until(phone, "tap fenlalor_icon_notification_white_off.png", "- New bill");
            var bill = Until(phone, "tap New bill", "== ParkingBillDetail ==");
            Assert.Contains("*More*", bill);        // the bills' tab shows the bill
            Assert.Contains("(01/01/2027 - 31/01/2027)", bill);
            Assert.Contains("RM 162.00", bill);
        }

        [Fact]
        public async Task A_pushed_message_shows_and_its_tap_opens_the_notifications_whether_the_app_runs_or_not()
        {
            await using var phone = await SignedIn();
            // A push command gives the title, the body and then key=value data fields, all
            // separated by "|".
            Assert.Contains("(notification 1) Bill ready: Your December bill is ready",
                phone.Do("push Bill ready|Your December bill is ready|NotificationType=1|NotificationId=9|EntityTableId=1"));
            Assert.Contains("- New bill", Until(phone, "notification tap 1", "- New bill"));

            phone.Do("back");
            // Two back presses leave the notification list and then the app, reaching the phone's
            // home screen.
            Assert.Contains("home screen", phone.Do("back"));
            // This push carries no data fields, yet its tap still opens the notification list,
            // this time from outside the app.
            Assert.Contains("(notification 1) Approved: Your pass was approved", phone.Do("push Approved|Your pass was approved"));
            var opened = Until(phone, "notification tap 1", "- New bill");
            Assert.Contains("(popup) NotificationPage", opened);
            Assert.Contains("- New bill", opened);
        }

        [Fact]
        public async Task The_push_id_the_phone_was_given_goes_to_the_server_with_the_user_settings()
        {
            await using var phone = await SignedIn();
            lock (phone.State.Gate)
            {
                // User 1's server record is looked up by the username the server stores, which
                // includes the country prefix the login form did not type.
                var user = phone.State.Users.Single(u => u.Username == "60123456789");
                Assert.StartsWith("push-", user.PushId);    // sent at login
                // The push id is cleared so the assertion below can show that saving settings
                // sends it again.
                user.PushId = null;
            }
            phone.Do("tap More");
            phone.Do("tap Settings");
            // Toggling notifications saves the settings, and that save carries the push id along
            // with the switch's new state.
            phone.Do("tap toggleNotification");
            lock (phone.State.Gate)
            {
                var user = phone.State.Users.Single(u => u.Username == "60123456789");
                Assert.StartsWith("push-", user.PushId);
                Assert.False(user.IsNotificationOn);
            }
        }

        [Fact]
        public async Task The_widget_set_up_on_a_lot_opens_its_gate_and_the_app_then_shows_the_parking()
        {
            await using var phone = await PhoneSession.StartAsync();
            // A widget added while logged out asks the user to log in rather than listing lots.
            Assert.Contains("Please login to your account.", Until(phone, "widget add", "Please login"));
            phone.Do("tap Log In");
            phone.Do("type Contact=123456789");
            phone.Do("type Password=Parking123");
            phone.Do("tap Log In");

            // Setting up lists each lot with its level, and the level is picked from the app.
            Assert.Contains("- Central Tower Car Park | Level B1", Until(phone, "widget tap Set up", "Level B1"));
            phone.Do("tap Level B1");
            // "widget show" is given as the repeated command, because re-reading the app screen
            // would not refresh the widget.
            Assert.Contains("- B1 Entry", Until(phone, "widget show", "- B1 Entry", "widget show"));
            // The gate with this id is switched on so that the widget's tap can reach it.
            phone.Do("gate A4C1380F9E2B on");
            phone.Do("widget tap B1 Entry");
            Assert.Contains("- B1 Exit", Until(phone, "widget show", "- B1 Exit", "widget show"));
            // Opening the gate from the widget leaves exactly one season-pass parking session for
            // pass 1001 on the server, and the widget then offers the exit.
            lock (phone.State.Gate)
                Assert.Single(phone.State.ParkingSessions, s => s.IsSeasonPass && s.SeasonPassId == 1001);

            phone.Do("back");
            var parked = Until(phone, "open", "B1 Entry");
            Assert.Contains("== CurrentParkingInfoPage ==", parked);
            Assert.Contains("B1 Entry", parked);

            // With bluetooth off, the widget asks for it to be turned on instead of listing gates.
            phone.Do("bluetooth off");
            Assert.Contains("turn on your bluetooth", Until(phone, "widget show", "turn on your bluetooth", "widget show"));
        }

        [Fact]
        public async Task A_deep_link_brings_the_closed_app_forward()
        {
            await using var phone = await SignedIn();
            // The app is first sent to the background with back, so the link has to bring it
            // forward.
            Assert.Contains("home screen", phone.Do("back"));
            var app = Until(phone, "link evmeza://open", "==");
            Assert.Contains("== SeasonPassContainerPage ==", app);
            Assert.DoesNotContain("home screen", app);
        }
    }
}
