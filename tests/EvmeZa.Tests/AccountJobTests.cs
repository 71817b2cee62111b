/*
 * Drives the app's account screens end to end through a PhoneSession, sending text commands such
 * as tap, type and wait and asserting on the screen text each command returns. Two helpers share
 * the session: TextedPin reads the verification pin the server recorded, under the state's Gate
 * lock, and TypePin enters it digit by digit. Each flow that needs a texted code calls TextedPin
 * first and TypePin second. Tests that read or change the server's state directly (users,
 * sessions, pin lifetime) take the Gate lock around that access.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The account jobs as a user does them on the phone, from the app's start.
    public class AccountJobTests
    {
        /// <summary>
        /// Returns the pin of the last verification for the number, in the order Values yields
        /// them; Last throws if no code was sent to that number. The tests type the contact without
        /// its 60 prefix (187654321) but look the pin up by the full number (60187654321).
        /// </summary>
        static string TextedPin(PhoneSession phone, string number)
        {
            lock (phone.State.Gate)
                return phone.State.Verifications.Values.Last(v => v.PhoneNo == number).Pin;
        }

        /// <summary>
        /// Types one character per box, Entry1 to Entry6, from the pin's first six characters, so a
        /// pin shorter than six throws IndexOutOfRangeException; the final wait 1 lets time pass
        /// before the next command reads the screen.
        /// </summary>
        static void TypePin(PhoneSession phone, string pin)
        {
            for (int i = 0; i < 6; i++)
                phone.Do($"type Entry{i + 1}={pin[i]}");
            phone.Do("wait 1");
        }

        [Fact]
        public async Task The_app_opens_on_the_welcome_page_until_a_user_signs_in_then_on_the_tabs_with_the_users_date_format_permissions_and_widget()
        {
            // SignedInAsync still opens on the welcome page (phone.First); the widget is added and
            // set up on level B1 before Reopen, and the asserts after Reopen check that these
            // choices and the permissions survive it.
            await using var phone = await PhoneSession.SignedInAsync();
            Assert.Contains("== WelcomePage ==", phone.First);
            Assert.Contains("[Log In]", phone.First);
            Assert.Contains("Sign Up", phone.First);
            phone.Do("widget add");
            phone.Do("widget tap Set up");
            phone.Do("tap Level B1");

            // The phone keeps the permissions granted at the first launch and the widget placed.
            Assert.Contains("*Season Pass*", phone.Reopen());
            phone.Do("wait 2");
            string home = phone.Do("tap Home");
            Assert.Contains("(pin) Central Tower Car Park", home);
            Assert.DoesNotContain("(permission asked)", home);
            Assert.Contains("- B1 Entry", phone.Do("widget show"));
            phone.Do("tap More");
            string settings = phone.Do("tap Settings");
            // Today's local date is formatted with the invariant culture, so the slashes in
            // dd/MM/yyyy stay slashes instead of becoming the machine culture's date separator.
            Assert.Contains("DATE FORMAT\n  " + System.DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture), settings);
        }

        [Fact]
        public async Task Signing_up_with_the_texted_pin_opens_the_tabs_and_logging_out_returns_to_welcome()
        {
            await using var phone = await PhoneSession.StartAsync();
            phone.Do("tap Sign Up");
            phone.Do("type Contact=187654321");
            Assert.Contains("Resend Activation Code", phone.Do("tap Send Activation Code"));
            // The pin is read only after Send Activation Code has answered, since TextedPin needs
            // the verification that tap made the server store.
            TypePin(phone, TextedPin(phone, "60187654321"));
            Assert.Contains("== SignUpDetailPage ==", phone.Do("screen"));

            phone.Do("type First Name=Mei");
            phone.Do("type Last Name=Lim");
            phone.Do("type Email=mei.lim@mail.example");
            phone.Do("type Car Plate Number=VBN3344");
            phone.Do("type Password=NewPass1");
            phone.Do("type Retype Password=NewPass1");
            // The final Sign Up must land on the tabs, marked by *Season Pass*; the server's Users
            // list is then checked for the new account, keyed by the full number with its 60
            // prefix.
            Assert.Contains("*Season Pass*", phone.Do("tap Sign Up"));
            lock (phone.State.Gate)
                Assert.Contains(phone.State.Users, u => u.Username == "60187654321" && u.FullName == "Mei Lim");

            phone.Do("tap More");
            phone.Do("tap Settings");
            // Logging out asks for confirmation first; after Yes every session in the server state
            // must be ended, not only the newest one.
            Assert.Contains("Are you sure you want to log out?", phone.Do("tap LOG OUT"));
            Assert.Contains("== WelcomePage ==", phone.Do("tap Yes"));
            lock (phone.State.Gate)
                Assert.All(phone.State.Sessions.Values, s => Assert.True(s.Ended));
        }

        [Fact]
        public async Task A_wrong_password_is_refused_and_a_reset_password_is_the_one_that_logs_in()
        {
            await using var phone = await PhoneSession.StartAsync();
            phone.Do("tap Log In");
            phone.Do("type Contact=123456789");
            phone.Do("type Password=Wrong999");
            Assert.Contains("The contact number or password is incorrect.", phone.Do("tap Log In"));
            // CloseButton dismisses the error before the forgot-password flow starts.
            phone.Do("tap CloseButton");

            phone.Do("tap Forgot password");
            phone.Do("type EntryPhoneNum=123456789");
            phone.Do("tap Request OTP");
            TypePin(phone, TextedPin(phone, "60123456789"));
            phone.Do("type New Password=Fresh2026");
            phone.Do("type Retype Password=Fresh2026");
            // Clearing Retype Password disables Submit even though both fields matched a step
            // earlier, so the button follows the fields' current contents; the value is typed
            // again before submitting.
            Assert.Contains("[Submit] (disabled)", phone.Do("type Retype Password="));
            phone.Do("type Retype Password=Fresh2026");
            Assert.Contains("Your password has been reset successfully.", phone.Do("tap Submit"));

            phone.Do("tap Done");
            phone.Do("type Contact=123456789");
            phone.Do("type Password=Parking123");
            // After the reset, the seeded password Parking123 must be refused and only the new
            // Fresh2026 accepted.
            Assert.Contains("The contact number or password is incorrect.", phone.Do("tap Log In"));
            phone.Do("tap CloseButton");
            phone.Do("type Password=Fresh2026");
            Assert.Contains("*Season Pass*", phone.Do("tap Log In"));
        }

        [Fact]
        public async Task An_expired_pin_gets_the_pages_message()
        {
            await using var phone = await PhoneSession.StartAsync();
            // A lifetime of zero minutes makes the pin expire as soon as it is sent, so typing the
            // correct pin gets the expiry message instead of the detail page.
            lock (phone.State.Gate)
                phone.State.PinLifetimeMinutes = 0;
            phone.Do("tap Sign Up");
            phone.Do("type Contact=187654321");
            phone.Do("tap Send Activation Code");
            TypePin(phone, TextedPin(phone, "60187654321"));
            Assert.Contains("The verification code has expired.", phone.Do("screen"));
        }

        [Fact]
        public async Task Signing_up_with_a_registered_email_gets_the_pages_message()
        {
            await using var phone = await PhoneSession.StartAsync();
            phone.Do("tap Sign Up");
            phone.Do("type Contact=187654321");
            phone.Do("tap Send Activation Code");
            TypePin(phone, TextedPin(phone, "60187654321"));
            phone.Do("type First Name=Mei");
            phone.Do("type Last Name=Lim");
            // The email belongs to the seeded user (Aina Rahman, user 1), while every other field
            // is valid, so only the duplicate email is refused.
            phone.Do("type Email=aina.rahman@mail.example");
            phone.Do("type Car Plate Number=VBN3344");
            phone.Do("type Password=NewPass1");
            phone.Do("type Retype Password=NewPass1");
            Assert.Contains("This email address is already registered.", phone.Do("tap Sign Up"));
        }

        [Fact]
        public async Task A_saved_login_opens_in_one_tap_until_the_account_is_removed_from_the_phone()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap More");
            phone.Do("tap Settings");
            phone.Do("tap LOG OUT");
            phone.Do("tap Yes");

            // After logout, Log In shows the saved account by name; removing it through the
            // BtnOption menu brings back the plain form, recognised by its Forgot password link.
            string saved = phone.Do("tap Log In");
            Assert.Contains("Aina Rahman", saved);
            Assert.Contains("Remove account from this device", phone.Do("tap BtnOption"));
            string cleared = phone.Do("tap Remove account from this device");
            Assert.DoesNotContain("Aina Rahman", cleared);
            Assert.Contains("Forgot password", cleared);
        }

        [Fact]
        public async Task Six_quick_taps_on_the_login_page_switch_to_the_test_server_which_shows_the_pin()
        {
            await using var phone = await PhoneSession.StartAsync();
            phone.Do("tap Log In");
            // x6 repeats the tap six times; afterwards the Sign Up screen prints the pin on its
            // own line, which the assert matches as newline, two spaces, pin, newline once
            // carriage returns are dropped.
            phone.Do("tap BackdoorBox x6");
            phone.Do("back");
            phone.Do("tap Sign Up");
            phone.Do("type Contact=187654321");
            string test = phone.Do("tap Send Activation Code");
            Assert.Contains("\n  " + TextedPin(phone, "60187654321") + "\n", test.Replace("\r", ""));
        }
    }
}
