/*
 * Drives the signed-in app through the season pass jobs by typing commands to a PhoneSession and
 * reading the printed screen back, then checks the in-process server's State. Each test starts a
 * fresh session through SignedIn, which waits until the applications list has loaded. Do and Until
 * poll the screen because the app fills it in the background, and Sees pairs a command with an
 * assertion on what follows. SendProof chains the offline payment steps up to the consent dialog,
 * so the tests that need that dialog all start from the same point. Reads of State are made under
 * its Gate lock, because the server shares those collections from this same process.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The season pass detail, payment, termination, management and My pass jobs as a user does them
    // on the phone, from the app's start. Seed: user 1 holds public pass 1 (approval 1), the group
    // passes 2 and 3 of Northwind Trading (approval 2) and approval 3, a public pass awaiting payment
    // of invoice 3. The applications list shows approval 3, then 2, then 1.
    public class PassJobTests
    {
        /// <summary>
        /// Returns only once "Pending Payment" is on screen, so every test begins with the list
        /// loaded. If the text never appears within Until's polls, the assertion fails here rather
        /// than at a later step.
        /// </summary>
        static async Task<PhoneSession> SignedIn()
        {
            var phone = await PhoneSession.SignedInAsync();
            Assert.Contains("Pending Payment", Until(phone, "Pending Payment"));
            return phone;
        }

        /// <summary>Does the command; the screen once it shows expected.</summary>
        static string Do(PhoneSession phone, string command, string expected)
        {
            string screen = phone.Do(command);
            // Polls only when the first screen lacks expected. After Until gives up, the result
            // can still lack it, so callers that need the text must assert it themselves, as Sees
            // does.
            return screen.Contains(expected) ? screen : Until(phone, expected);
        }

        /// <summary>Does the command and checks the screen then shows expected.</summary>
        static void Sees(PhoneSession phone, string command, string expected) =>
            Assert.Contains(expected, Do(phone, command, expected));

        /// <summary>The screen once it shows text (the app loads in the background), after a few seconds at most.</summary>
        static string Until(PhoneSession phone, string text)
        {
            // Reads the current screen first, so a text that is already shown costs no wait.
            string screen = phone.Do("screen");
            // At most 10 waits of 0.5 seconds, each also waiting for the phone to go quiet. On
            // timeout the last screen is returned without failing.
            for (int i = 0; i < 10 && !screen.Contains(text); i++)
                screen = phone.Do("wait 0.5");
            return screen;
        }

        static string ProofFile()
        {
            // A fixed name in the temp folder is rewritten on each call. Its content "bank slip"
            // is what the offline proof test later reads back from StoredFiles.
            string path = Path.Combine(Path.GetTempPath(), "evmeza-bank-slip.jpg");
            File.WriteAllText(path, "bank slip");
            return path;
        }

        // Sends a proof for the pending application; the e-invoice consent dialog follows.
        static string SendProof(PhoneSession phone)
        {
            // Waits for the Pay Now button so the detail has loaded before the payment choices are
            // tapped.
            Do(phone, "tap Pending Payment", "[Pay Now]");
            phone.Do("tap Pay Now");
            phone.Do("tap Offline Payment");
            phone.Do("tap Select File");
            phone.Do($"file {ProofFile()}");
            // The first Confirm only raises the confirmation question; the second Confirm, below,
            // submits the proof.
            Sees(phone, "tap Confirm", "Do you want to confirm this offline payment?");
            phone.Do("tap Confirm");
            // Returns the screen that holds the consent dialog, so each caller can choose Agree or
            // Disagree.
            return Until(phone, "E-Invoice Consent");
        }

        [Fact]
        public async Task The_detail_shows_the_buttons_of_the_application_status()
        {
            await using var phone = await SignedIn();
            // "Contact Parking Office" appears on the detail for every status shown here, so it
            // serves as the sign that the page has finished loading.
            var pending = Do(phone, "tap Pending Payment", "Contact Parking Office");
            Assert.Contains("== SeasonPassDetailPage ==", pending);
            Assert.Contains("[Pay Now]", pending);
            Assert.Contains("[Cancel Application]", pending);
            Assert.Contains("RM 195.80", pending);
            Assert.DoesNotContain("[Terminate]", pending);

            phone.Do("back");
            // The group pass detail offers management and termination, but neither payment nor
            // lost-pass reporting.
            var group = Do(phone, "tap Public Pass - Northwind Trading", "Contact Parking Office");
            Assert.Contains("[Manage Pass]", group);
            Assert.Contains("[Terminate]", group);
            Assert.DoesNotContain("[Pay Now]", group);
            Assert.DoesNotContain("[Report Lost Pass]", group);
        }

        [Fact]
        public async Task Paying_online_ends_at_the_gateways_unpaid_answer_and_keeps_the_invoice_unpaid()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap Pending Payment", "[Pay Now]");
            Sees(phone, "tap Pay Now", "Online Payment");
            // The gateway page answers that the payment was not completed; returning to the app
            // then shows the failure message.
            Sees(phone, "tap Online Payment", "The payment was not completed.");
            Sees(phone, "tap Return to the app", "Payment failed. Please try again.");
            // Invoice 3 keeps status 0 after the unpaid gateway answer.
            lock (phone.State.Gate)
                Assert.Equal(0, phone.State.PassInvoices.Single(i => i.Id == 3).Status);
        }

        [Fact]
        public async Task An_offline_proof_sets_the_payment_pending_verification()
        {
            await using var phone = await SignedIn();
            Assert.Contains("E-Invoice Consent", SendProof(phone));
            lock (phone.State.Gate)
            {
                // The proof bytes are looked up by the invoice's ProofKey and must equal what
                // ProofFile wrote, which shows the upload reached the server.
                var invoice = phone.State.PassInvoices.Single(i => i.Id == 3);
                Assert.Equal(2, invoice.Status);
                Assert.Equal("bank slip", System.Text.Encoding.UTF8.GetString(phone.State.StoredFiles[invoice.ProofKey]));
            }
            // Disagreeing raises a Consent Required notice. After it is closed and the user goes
            // back, the application is listed as Pending Approval.
            Sees(phone, "tap Disagree", "Consent Required");
            phone.Do("tap CloseButton");
            Sees(phone, "back", "Pending Approval | Central Tower Car Park | Public Pass");
        }

        [Fact]
        public async Task Agreeing_to_e_invoices_after_paying_opens_the_request_and_skipping_it_ends_the_application()
        {
            await using var phone = await SignedIn();
            SendProof(phone);
            // Agreeing opens the e-invoice request page. Skip then returns to the applications
            // list with the submitted message.
            Sees(phone, "tap Agree", "== EInvoiceInfoPage ==");
            var list = Do(phone, "tap Skip", "has been submitted");
            Assert.Contains("Your season pass application for Central Tower Car Park has been submitted.", list);
            Assert.Contains("Pending Approval | Central Tower Car Park", list);
            // An entry under key 1 exists even though the request itself was skipped.
            lock (phone.State.Gate)
                Assert.True(phone.State.EInvoiceConsentDates.ContainsKey(1));
        }

        [Fact]
        public async Task A_pending_application_is_cancelled()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap Pending Payment", "[Cancel Application]");
            // Cancelling needs a confirmation. Afterwards the list shows Cancelled and invoice 3
            // holds status 3.
            Sees(phone, "tap Cancel Application", "Are you sure you want to cancel this season pass application?");
            Sees(phone, "tap Confirm", "Cancelled | Central Tower Car Park | Public Pass");
            lock (phone.State.Gate)
                Assert.Equal(3, phone.State.PassInvoices.Single(i => i.Id == 3).Status);
        }

        [Fact]
        public async Task Reporting_a_lost_pass_charges_its_fee_through_the_gateway()
        {
            await using var phone = await SignedIn();
            // The detail of Public Pass #2 offers Report Lost Pass, unlike the group pass detail
            // checked in the first test.
            Sees(phone, "tap Public Pass #2", "[Report Lost Pass]");
            Sees(phone, "tap Report Lost Pass", "RM 30.00");
            // Here Pay Now goes straight to the gateway popup, without the online or offline
            // choice.
            Sees(phone, "tap Pay Now", "(popup) PaymentWebView");
            lock (phone.State.Gate)
            {
                // The fee is the only invoice of type 2. It belongs to season pass 1, has status 0
                // like the unpaid invoice above, and totals 30.0, matching the RM 30.00 shown.
                var fee = phone.State.PassInvoices.Single(i => i.InvoiceType == 2);
                Assert.Equal((1, 0, 30.0), (fee.SeasonPassId.Value, fee.Status, fee.Total));
                // Pass 1 is already at status 4 while its fee is still unpaid.
                Assert.Equal(4, phone.State.HeldPasses.Single(p => p.Id == 1).Status);
            }
        }

        [Fact]
        public async Task A_group_pass_is_terminated_with_a_reason_and_the_popup_shows_its_expiry()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap Public Pass - Northwind Trading", "[Terminate]");
            Sees(phone, "tap Terminate", "== TerminatePassPage ==");
            // The holder's row must be ticked before Terminate goes on to the reason choice.
            // RadioButton3 picks the reason option stored as 3.
            Sees(phone, "tap +6591234567", "[x]");
            phone.Do("tap Terminate");
            phone.Do("tap RadioButton3");
            phone.Do("type EntDescription=Moving to another office");
            // The last Terminate shows a popup with the pass's end date. With one of the two group
            // passes ended, the list shows Partially Terminated.
            var done = Do(phone, "tap Terminate", "stays valid until");
            Assert.Contains("Partially Terminated | Central Tower Car Park", done);
            lock (phone.State.Gate)
            {
                var pass = phone.State.HeldPasses.Single(p => p.Id == 2);
                Assert.Equal((5, 3, "Moving to another office"), (pass.Status, pass.TerminateReasonOption.Value, pass.TerminateReason));
                // The expected text is built from the stored EndDate as dd/MM/yyyy, so the popup
                // must format the date the same way.
                Assert.Contains("Your pass stays valid until " + pass.EndDate.ToString("dd/MM/yyyy"), done);
            }
        }

        [Fact]
        public async Task A_group_pass_given_to_a_contact_no_user_has_shows_no_former_holder()
        {
            await using var phone = await SignedIn();
            // Adds to the phone's address book a contact whose number belongs to no seeded user.
            phone.Do("contact Farid Ismail|+60 12-555 7788");
            Do(phone, "tap Public Pass - Northwind Trading", "[Terminate]");
            Do(phone, "tap Manage Pass", "- 2");
            // The header icon on the management list opens the contact picker. Picking the contact
            // fills the entry with the number stripped of spaces, dash and the 60 country code.
            Do(phone, "tap RightHeaderIcon", "fenlalor_icon_contact_framed.png");
            Sees(phone, "tap fenlalor_icon_contact_framed.png", "- Farid Ismail");
            Sees(phone, "tap Farid Ismail", "\"entry\": 125557788");
            // Saving stores the number with 60 in front and no plus sign, as the State check below
            // shows.
            Sees(phone, "tap RightHeaderIcon", "- 1 | +60125557788");
            lock (phone.State.Gate)
                Assert.Equal("60125557788", phone.State.HeldPasses.Single(p => p.Id == 2).UsedByPhone);
            phone.Do("back");
            phone.Do("back");
            // Used By shows a dash because no user owns that number, even though UsedByPhone is
            // set.
            Sees(phone, "tap My Pass", "Season Pass ID: 2 | Card Number: 7000203 | Car Plate Number: | SGX4821K | Used By: | -");
        }

        [Fact]
        public async Task The_invoice_is_downloaded_and_opened_as_a_pdf()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap Pending Payment", "[Invoice]");
            // The Invoice button downloads invoice 3 and hands the file to the system viewer as a
            // PDF.
            var opened = Do(phone, "tap Invoice", "(opened)");
            Assert.Contains("(opened) android.intent.action.VIEW application/pdf", opened);
            Assert.Contains("Invoice_3.pdf", opened);
        }

        [Fact]
        public async Task Contacting_the_parking_office_writes_a_mail_to_the_site()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap Public Pass - Northwind Trading", "[Terminate]");
            // The mail goes to the site's office, with a subject that names the car park.
            var mail = Do(phone, "tap Contact Parking Office", "(opened)");
            Assert.Contains("(opened) mail to office@central-tower.example", mail);
            Assert.Contains("Season Pass - Central Tower Car Park", mail);
        }

        [Fact]
        public async Task My_pass_lists_the_passes_by_group()
        {
            await using var phone = await SignedIn();
            // Passes are grouped under the company heading and a Public Pass heading. Each row
            // gives the pass id, the card number and the plates.
            var list = Do(phone, "tap My Pass", "Season Pass ID: 1");
            Assert.Contains("- Northwind Trading", list);
            Assert.Contains("Season Pass ID: 2 | Card Number: 7000203", list);
            Assert.Contains("- Public Pass", list);
            Assert.Contains("Season Pass ID: 1 | Card Number: 7000184 | Car Plate Number: | WXY1234", list);
        }

        [Fact]
        public async Task A_pass_shows_its_info_and_can_be_reported_lost_from_my_pass()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap My Pass", "7000184");
            // Tapping the card number opens the pass's info; "Expire On" marks that it has loaded.
            var info = Do(phone, "tap 7000184", "Expire On");
            Assert.Contains("== MyPassDetailPage ==", info);
            Assert.Contains("30/06/2027", info);
            Assert.Contains("B1-N-017", info);
            phone.Do("tap Report Lost Pass");
            // From My pass the report needs only a Confirm before the gateway popup, and pass 1
            // ends at status 4, as in the detail-page report.
            Sees(phone, "tap Confirm", "(popup) PaymentWebView");
            lock (phone.State.Gate)
                Assert.Equal(4, phone.State.HeldPasses.Single(p => p.Id == 1).Status);
        }

        [Fact]
        public async Task A_car_plate_is_added_to_a_pass_and_a_held_plate_is_refused()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap My Pass", "7000184");
            Do(phone, "tap 7000184", "[Edit]");
            Do(phone, "tap Edit", "Add New Car Plate");
            phone.Do("tap Add New Car Plate");
            phone.Do("type carPlateEntry=SGX 4821K");
            // "SGX 4821K" is refused because, once its space is dropped, it equals the plate
            // already held on pass 2.
            Sees(phone, "tap Add", "This car plate number has already been entered.");
            phone.Do("tap CloseButton");
            phone.Do("tap Add New Car Plate");
            phone.Do("type carPlateEntry=vab 1234");
            // Lowercase "vab 1234" is shown as VAB1234: it is upper-cased and its space removed.
            Sees(phone, "tap Add", "VAB1234");
            // The header icon saves and Yes confirms. The plates are then listed in the order they
            // were entered, and the server keeps the same order.
            phone.Do("tap RightHeaderIcon");
            phone.Do("tap Yes");
            Assert.Contains("Car Plate Number: | WXY1234, VAB1234", Until(phone, "VAB1234"));
            lock (phone.State.Gate)
                Assert.Equal(new[] { "WXY1234", "VAB1234" }, phone.State.HeldPasses.Single(p => p.Id == 1).VehicleNos);
        }
    }
}
