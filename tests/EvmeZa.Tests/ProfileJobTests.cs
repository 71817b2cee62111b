/*
 * Drives the seeded user's profile, settings and support screens through a scripted phone session,
 * one PhoneSession per test, and checks both the text each command prints and the server state it
 * leaves behind. Each test starts from the More tab via SignedIn, then sends tap, type, pick,
 * file, wait and back commands in the order a user would, and asserts on the returned screen text.
 * Server records are read through phone.State, under its Gate lock. The await using disposes the
 * session when each test ends.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The profile, settings and support jobs as the seeded user does them on the phone.
    public class ProfileJobTests
    {
        /// <summary>
        /// Signs in and opens the More tab, the starting point every test here assumes; each test
        /// navigates on from there, e.g. "tap View Profile".
        /// </summary>
        static async Task<PhoneSession> SignedIn()
        {
            var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap More");
            return phone;
        }

        /// <summary>
        /// Looks up user Id 1 in the server state under the Gate lock, and First throws if that
        /// user is gone. The lock covers only the lookup, so fields read off the returned object
        /// afterwards are read outside it.
        /// </summary>
        static ParkingServer.User Aina(PhoneSession phone)
        {
            lock (phone.State.Gate)
                return phone.State.Users.First(u => u.Id == 1);
        }

        [Fact]
        public async Task The_profile_shows_the_seeded_personal_account_vehicle_and_card_data()
        {
            await using var phone = await SignedIn();
            string profile = phone.Do("tap View Profile");
            // Each value only has to appear somewhere in the printed profile; order and layout
            // aren't checked. The card number is expected in its masked form.
            foreach (string text in new[] { "Aina", "Rahman", "Female", "12/04/1990", "+60123456789", "aina.rahman@mail.example", "WXY1234", "411111******1111" })
                Assert.Contains(text, profile);
        }

        [Fact]
        public async Task A_second_vehicle_is_added_beside_the_first_and_both_come_back_from_the_server()
        {
            await using var phone = await SignedIn();
            phone.Do("tap View Profile");
            phone.Do("tap imgEditVehicle");
            // Adds a second vehicle row; the "#2" suffix in the next commands targets the fields
            // of that new row rather than the first.
            phone.Do("tap fenlalor_icn_add_orange.png");
            phone.Do("type Description #2=Work van");
            phone.Do("type Registration No. #2=BKL 2210");
            phone.Do("pick Type #2=MPV");
            phone.Do("tap RightHeaderIcon");
            // Aina takes the same Gate lock again inside this one; C# locks are reentrant on one
            // thread, so this doesn't deadlock. The plate order is asserted, so the new vehicle
            // must come after the existing one.
            lock (phone.State.Gate)
                Assert.Equal(new[] { "WXY1234", "BKL 2210" }, Aina(phone).Vehicles.Select(v => v.RegistrationNumber));

            // Leaving and reopening the profile reloads it, so the checks below see what the
            // server sent back, not what was typed.
            phone.Do("back");
            string profile = phone.Do("tap View Profile");
            Assert.Contains("Family car\n  Car Plate Number\n  WXY1234\n  Type\n  Sedan", profile);
            Assert.Contains("Work van\n  Car Plate Number\n  BKL 2210\n  Type\n  MPV", profile);
        }

        [Fact]
        public async Task A_changed_name_shows_and_a_changed_password_needs_the_old_one_and_is_the_next_login()
        {
            await using var phone = await SignedIn();
            phone.Do("tap View Profile");
            phone.Do("tap imgEditPersonal");
            phone.Do("type First Name=Nur");
            // Save returns to the profile, which must already show the new first name beside the
            // unchanged last name.
            Assert.Contains("Nur Rahman", phone.Do("tap Save"));
            Assert.Equal("Nur", Aina(phone).FirstName);

            phone.Do("tap imgEditAccount");
            phone.Do("tap lblPassword");
            // A wrong current password with a matching new pair is refused and the page stays
            // open; only the current password is retyped before the second submit.
            phone.Do("type EntryCurrentPass=Wrong123");
            phone.Do("type EntryNewPass=Better2026");
            phone.Do("type EntryRetypePass=Better2026");
            Assert.Contains("Incorrect password.", phone.Do("tap BtnSubmit"));
            phone.Do("type EntryCurrentPass=Parking123");
            Assert.Contains("== ProfilePage ==", phone.Do("tap BtnSubmit"));
            // The server keeps the lowercase hex Md5 digest, so the expected value is hashed the
            // same way.
            Assert.Equal(ProfileTests.Md5("Better2026"), Aina(phone).Password);

            Assert.Contains("Nur Rahman", phone.Do("back"));
            phone.Do("tap Settings");
            phone.Do("tap LOG OUT");
            phone.Do("tap Yes");
            phone.Do("tap Log In");
            phone.Do("tap BtnOption");
            // Clears the remembered password so that the typed one is the one checked.
            phone.Do("tap Remove saved password");
            phone.Do("type Password=Parking123");
            // The old password no longer works; the error dialog has to be closed before the next
            // attempt.
            Assert.Contains("The contact number or password is incorrect.", phone.Do("tap Log In"));
            phone.Do("tap CloseButton");
            phone.Do("type Password=Better2026");
            Assert.Contains("*Season Pass*", phone.Do("tap Log In"));
        }

        [Fact]
        public async Task Saved_company_e_invoice_details_need_a_valid_TIN_and_then_show_on_the_profile()
        {
            await using var phone = await SignedIn();
            phone.Do("tap View Profile");
            phone.Do("tap imgEditEInvoice");
            Assert.Contains("== EInvoiceInfoPage ==", phone.Do("tap Agree"));
            foreach (string field in new[] { "Company Name=Rahman Trading Sdn Bhd", "Business Registration No.=202301012345", "TIN=IG12345678901",
                "Email=accounts@rahman.example", "Contact No.=0123456789", "Address=12 Jalan Ampang", "Postcode=50450", "City=Kuala Lumpur" })
                phone.Do("type " + field);
            phone.Do("pick State=Selangor");
            // The form is refused with TIN IG12345678901 and stays open; changing only the TIN to
            // C12345678901 lets the next submit through, so the other typed fields are kept
            // between attempts.
            Assert.Contains("== EInvoiceInfoPage ==", phone.Do("tap Submit"));

            phone.Do("type TIN=C12345678901");
            string profile = phone.Do("tap Submit");
            Assert.Contains("== ProfilePage ==", profile);
            Assert.Contains("Rahman Trading Sdn Bhd", profile);
            // The profile joins address, postcode, city and state into one line and appends the
            // country.
            Assert.Contains("12 Jalan Ampang, 50450 Kuala Lumpur, Selangor, Malaysia", profile);
        }

        [Fact]
        public async Task A_picked_photo_is_uploaded_and_shows_in_the_More_header_after_the_app_starts_again()
        {
            // Walks up from the run's directory to the folder holding EvmeZa.sln to find a real
            // image in the Android project; if no ancestor has it, GetDirectoryName ends up
            // returning null and Path.Combine throws.
            string root = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(root, "EvmeZa.sln")))
                root = Path.GetDirectoryName(root);
            string photo = Path.Combine(root, "002_EvmeZaDroid", "Resources", "drawable", "gray_pin.png");

            await using var phone = await SignedIn();
            // Before the upload the More header shows no photo marker, so the final check proves
            // the change.
            Assert.DoesNotContain("(photo)", phone.Do("screen"));
            phone.Do("tap View Profile");
            phone.Do("tap BtnEditProfileImg");
            phone.Do("tap Choose Photo");
            phone.Do("file " + photo);
            // The wait gives the background upload time to finish before the server state is read.
            phone.Do("wait 2");
            string uploaded = Aina(phone).PhotoFile;
            Assert.StartsWith("1-", uploaded);

            phone.Do("back");
            phone.Do("back");
            // Reopens the app, so the header must get the photo from the server rather than from
            // the page that picked it.
            phone.Do("open");
            Assert.Contains("(photo) " + uploaded, phone.Do("tap More"));
        }

        [Fact]
        public async Task Choosing_Malay_changes_the_page_texts_and_the_users_setting()
        {
            await using var phone = await SignedIn();
            phone.Do("tap Settings");
            phone.Do("tap English");
            // Picking Malay re-renders Settings at once with its title and logout button
            // translated, and stores "ms-my" as the user's Language on the server.
            string malay = phone.Do("tap Malay");
            Assert.Contains("Tetapan", malay);
            Assert.Contains("[LOG KELUAR]", malay);
            Assert.Equal("ms-my", Aina(phone).Language);
            // Pages reached afterwards are translated too, not only the one that made the change.
            Assert.Contains("[Lihat Profil]", phone.Do("back"));
        }

        [Fact]
        public async Task Contacting_the_parking_office_composes_a_mail_to_the_chosen_office()
        {
            await using var phone = await SignedIn();
            phone.Do("tap Contact Parking Office");
            // Choosing the problem type lists the offices; picking one composes a mail to that
            // office's address carrying the problem text.
            Assert.Contains("Riverside Mall Car Park", phone.Do("tap BtnCannotEnterExit"));
            string mail = phone.Do("tap Riverside Mall Car Park");
            Assert.Contains("(opened) mail to parking@riversidemall.example", mail);
            Assert.Contains("Cannot enter or exit the car park", mail);
        }

        [Fact]
        public async Task An_account_deleted_on_the_mailed_request_logs_out_to_welcome_and_cannot_log_in()
        {
            await using var phone = await SignedIn();
            phone.Do("tap View Profile");
            phone.Do("tap Account Deletion");
            phone.Do("type Description=Moving overseas");
            string sent = phone.Do("tap BtnSend");
            Assert.Contains("(opened) mail to", sent);
            Assert.Contains("Moving overseas", sent);

            // The support office acts on the mail.
            phone.State.DeleteAccount("60123456789");
            phone.Do("back");
            phone.Do("tap Settings");
            phone.Do("tap LOG OUT");
            // With the account gone, logging out still ends on the Welcome page.
            Assert.Contains("== WelcomePage ==", phone.Do("tap Yes"));
            phone.Do("tap Log In");
            phone.Do("tap BtnOption");
            // Forgetting the account on this device makes the form ask for the contact again;
            // "123456789" is the deleted 60123456789 without its leading 60.
            phone.Do("tap Remove account from this device");
            phone.Do("type Contact=123456789");
            phone.Do("type Password=Parking123");
            Assert.Contains("The contact number or password is incorrect.", phone.Do("tap Log In"));
        }
    }
}
