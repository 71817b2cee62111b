/*
 * Drives season pass listing, browsing and purchase through a scripted phone session that starts
 * logged out and signs in through the login form. Every command goes through the local Do wrapper,
 * which keeps asking for the screen until a page header appears, so assertions see a whole page
 * even when the phone is slow. After the on-screen steps, tests check the server's records through
 * phone.State under its Gate lock, and one test edits those records first to set up its case.
 * Prices are asserted as the exact RM strings shown.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The season pass application and purchase jobs as a user does them on the phone, from the app's
    // start (it opens on the Season Pass tab, sub-tab "My Application", once signed in).
    public class PurchaseJobTests
    {
        /// <summary>
        /// Types the command and returns what the phone printed, waiting for the screen when the phone
        /// is slow to settle.
        /// </summary>
        static string Do(PhoneSession phone, string command)
        {
            // A printed page carries a line starting "== " with its name; until that marker shows,
            // "screen" is sent up to ten more times and each output appended, so the result can
            // hold several printouts.
            string printed = phone.Do(command);
            for (int i = 0; i < 10 && !printed.Contains("\n== "); i++)
                printed += phone.Do("screen");
            return printed;
        }

        /// <summary>
        /// The defaults sign in the seeded user with the form's default country; a country is
        /// picked only when given, e.g. "Singapore (+65)".
        /// </summary>
        static async Task<PhoneSession> SignedIn(string contact = "123456789", string password = "Parking123", string country = null)
        {
            var phone = await PhoneSession.StartAsync();
            Do(phone, "tap Log In");
            Do(phone, "type Contact=" + contact);
            if (country != null)
                Do(phone, "pick Country=" + country);
            Do(phone, "type Password=" + password);
            // Reaching the "My Application" sub-tab marks a successful login.
            Assert.Contains("My Application", Do(phone, "tap Log In"));
            return phone;
        }

        [Fact]
        public async Task The_applications_list_filters_by_status()
        {
            await using var phone = await SignedIn();
            // The status filter offers Pending Payment among its choices; Active must list exactly
            // two Central Tower applications.
            Assert.Contains("Pending Payment", Do(phone, "tap Status"));
            var active = Do(phone, "tap Active");
            Assert.Equal(2, active.Split('\n').Count(l => l.Contains("- Active | Central Tower Car Park")));

            // The left dropdown arrow reopens the status choices to switch the filter.
            Do(phone, "tap ImgDropDownLeft");
            var pending = Do(phone, "tap Pending Payment");
            Assert.Contains("- Pending Payment | Central Tower Car Park", pending);
            Assert.DoesNotContain("- Active |", pending);
        }

        [Fact]
        public async Task An_operator_shows_its_own_car_parks_on_the_list_and_the_map_with_their_passes_and_contact()
        {
            await using var phone = await SignedIn();
            // The header icon lists both operators; choosing one limits the car parks to its own.
            Assert.Contains("Metro Parking Management | Riverside Property Services", Do(phone, "tap RightHeaderIcon"));
            var riverside = Do(phone, "tap Riverside Property Services");
            Assert.Contains("- Riverside Mall Car Park", riverside);
            Assert.DoesNotContain("Central Tower Car Park", riverside);

            // The car park shows its passes, each with its own Buy button; All restores the full
            // list, and the header icon then switches to the map with car parks as pins.
            var passes = Do(phone, "tap Riverside Mall Car Park");
            Assert.Contains("- Weekly Public Pass | [Buy]", passes);
            Assert.Contains("- Tenant Courtesy Pass | [Buy]", passes);
            Assert.Contains("- Central Tower Car Park", Do(phone, "tap All"));
            Assert.Contains("(pin) Riverside Mall Car Park", Do(phone, "tap RightHeaderIcon"));
            Do(phone, "tap Riverside Mall Car Park");
            Do(phone, "tap Contact");
            Assert.Contains("(opened) dial +60327654321", Do(phone, "tap +60327654321"));
            Assert.Contains("- Tenant Courtesy Pass | [Buy]", Do(phone, "tap Public Pass"));
        }

        [Fact]
        public async Task A_public_pass_is_bought_with_terms_and_a_form_with_attachments_and_then_waits_for_its_payment()
        {
            await using var phone = await SignedIn();
            // A small file with a PDF header, written to the temp folder to attach as the company
            // letter.
            string letter = Path.Combine(Path.GetTempPath(), "company-letter.pdf");
            File.WriteAllText(letter, "%PDF-1.4\n% company letter\n");

            Do(phone, "tap RightHeaderIcon");
            Do(phone, "tap Metro Parking Management");
            Do(phone, "tap Central Tower Car Park");
            Assert.Contains("Monthly Public Pass", Do(phone, "tap Buy"));
            Do(phone, "type TOTAL PASSES TO PURCHASE=1");
            Do(phone, "type FULL NAME=Aina Rahman");
            Do(phone, "type ADDRESS=12 Jalan Ampang");
            // Confirm leads to the floor choice; picking a floor prices the order.
            Assert.Contains("- B1 South", Do(phone, "tap Confirm"));
            // 120 contract + 10 admin + 5 card fee, taxed at 8% (10.80), plus the 50 deposit.
            Assert.Contains("RM 195.80", Do(phone, "tap B1 North"));

            // The terms open as a web page; the checkbox must be ticked before Confirm moves on to
            // the company form.
            Assert.Contains("(web) Season pass terms", Do(phone, "tap Confirm"));
            Do(phone, "tap cbAcceptTerms");
            Assert.Contains("COMPANY INFORMATION", Do(phone, "tap Confirm"));
            Do(phone, "type Company registration no.=202601234567");
            // The attachment icon opens the file picker; the wait lets the upload finish before
            // the screen is read back.
            Do(phone, "tap icn_attachment.png");
            Do(phone, "file " + letter);
            Do(phone, "wait 2");
            Assert.Contains("Company letter | company-letter.pdf", Do(phone, "screen"));

            Assert.Contains("SEASON PASS HOLDER INFORMATION", Do(phone, "tap Next"));
            // The floor plan link opens a web page keyed for this application; back returns to the
            // form.
            Assert.Contains("/web/App_Mobile/ParkingBay/View.aspx?key=", Do(phone, "tap Floor Plan"));
            Do(phone, "back");
            Do(phone, "tap icn_org_down.png");
            Do(phone, "tap +60");
            Do(phone, "type User Mobile Number=123456789");
            Do(phone, "type IC / passport no.=9001011234");
            Do(phone, "type Car Plate Number=wxy 1234");
            // The first plate is refused as already entered and OK closes the notice; a different
            // plate then reaches the confirmation question.
            Assert.Contains("This car plate number has already been entered.", Do(phone, "tap Submit"));
            Do(phone, "tap OK");
            Do(phone, "type Car Plate Number=VAB 2026");
            Assert.Contains("Do you want to submit the application?", Do(phone, "tap Submit"));
            var detail = Do(phone, "tap Yes");
            Assert.Contains("== SeasonPassDetailPage ==", detail);
            Assert.Contains("[Pay Now]", detail);

            Assert.Contains("- Pending Payment | Central Tower Car Park | Public Pass", Do(phone, "back"));
            lock (phone.State.Gate)
            {
                // The letter is stored under a key containing "/Application/1/1/" ending in .pdf;
                // the newest approval must have Status 7, hold the typed plate in its form and
                // point at an invoice with Status 0.
                Assert.Contains(phone.State.StoredFiles.Keys, k => k.Contains("/Application/1/1/") && k.EndsWith(".pdf"));
                var approval = phone.State.PassApprovals.Last();
                Assert.Equal(7, approval.Status);
                Assert.Contains("VAB 2026", approval.Form.ToJsonString());
                Assert.Equal(0, phone.State.PassInvoices.Single(i => i.Id == approval.InvoiceId).Status);
            }
        }

        [Fact]
        public async Task A_company_pass_is_priced_for_the_passes_and_cycles_chosen_and_an_unknown_company_id_is_refused()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap RightHeaderIcon");
            Do(phone, "tap Metro Parking Management");
            Do(phone, "tap Company");
            Do(phone, "type COMPANY ID=XYZ999");
            Do(phone, "type TOTAL PASSES TO PURCHASE=2");
            // An unknown company ID is refused before the floor choice; after OK only the ID is
            // retyped, the passes count staying as typed.
            Assert.Contains("The company ID is invalid.", Do(phone, "tap Next"));
            Do(phone, "tap OK");

            Do(phone, "type COMPANY ID=NWT001");
            Assert.Contains("Northwind Trading", Do(phone, "tap Next"));
            Do(phone, "tap Confirm");
            Assert.Contains("RM 445.60", Do(phone, "tap B1 South"));

            // Tapping the cycle value "1" opens the Contract Cycle picker; 3 cycles and 6 passes
            // are set and Calculate reprices.
            Assert.Contains("Contract Cycle", Do(phone, "tap 1"));
            Do(phone, "tap 3");
            Do(phone, "type EntGroupPassCount=6");
            // 6 passes at the 130 tier for 3 cycles (390 each) + 20 admin, taxed at 8%, plus 6 × 50 deposit.
            var priced = Do(phone, "tap Calculate");
            // Traced: 6 × 390 = 2340, plus 20 admin = 2360, plus 8% tax 188.80 = 2548.80, plus 300
            // deposit = 2848.80.
            Assert.Contains("RM 390.00", priced);
            Assert.Contains("RM 2848.80", priced);
            Assert.Contains("[Confirm]", priced);
        }

        [Fact]
        public async Task A_member_asking_for_several_passes_enrolls_and_the_join_request_is_made()
        {
            // Signs in the Singapore user; removing user 2 from group 1's members under the Gate
            // lock leaves that user no admin of the company when the floor is picked.
            await using var phone = await SignedIn("91234567", "Secret456", "Singapore (+65)");
            lock (phone.State.Gate)
                phone.State.FindUserGroup(1).MemberUserIds.Remove(2);

            Do(phone, "tap RightHeaderIcon");
            Do(phone, "tap Metro Parking Management");
            Do(phone, "tap Company");
            Do(phone, "type COMPANY ID=NWT001");
            Do(phone, "type TOTAL PASSES TO PURCHASE=2");
            Do(phone, "tap Next");
            Do(phone, "tap Confirm");
            Assert.Contains("You are not an admin of Northwind Trading.", Do(phone, "tap B1 North"));
            // Enrolling makes the join request and returns to the season pass pages on New
            // Application; the server then holds an approval for user 2 with ApprovalType 1,
            // Status 2 and FloorId 111.
            var joined = Do(phone, "tap Enroll as company admin");
            Assert.Contains("== SeasonPassContainerPage ==", joined);
            Assert.Contains("New Application", joined);
            lock (phone.State.Gate)
                Assert.Contains(phone.State.PassApprovals, a => a.UserId == 2 && a.ApprovalType == 1 && a.Status == 2 && a.FloorId == 111);
        }

        [Fact]
        public async Task A_free_pass_is_completed_without_a_payment()
        {
            await using var phone = await SignedIn();
            Do(phone, "tap RightHeaderIcon");
            Do(phone, "tap Riverside Property Services");
            Do(phone, "tap Riverside Mall Car Park");
            // "Buy #2" taps the second Buy button on the list, the one for the tenant pass.
            Assert.Contains("Tenant Courtesy Pass", Do(phone, "tap Buy #2"));
            Do(phone, "type TOTAL PASSES TO PURCHASE=1");
            Do(phone, "type FULL NAME=Aina Rahman");
            Do(phone, "type ADDRESS=12 Jalan Ampang");
            Assert.Contains("RM 0.00", Do(phone, "tap Confirm"));

            // With a zero total the application completes at once and is listed as Active, with no
            // payment step.
            var done = Do(phone, "tap Confirm");
            Assert.Contains("Your season pass application for Riverside Mall Car Park has been submitted.", done);
            Assert.Contains("- Active | Riverside Mall Car Park | Public Pass", done);
        }
    }
}
