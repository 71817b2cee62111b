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
        static async Task<PhoneSession> SignedIn(string contact = "123456789", string password = "Parking123", string country = null)
        {
            var phone = await PhoneSession.StartAsync();
            phone.Do("tap Log In");
            phone.Do("type Contact=" + contact);
            if (country != null)
                phone.Do("pick Country=" + country);
            phone.Do("type Password=" + password);
            Assert.Contains("My Application", phone.Do("tap Log In"));
            return phone;
        }

        [Fact]
        public async Task The_applications_list_filters_by_status()
        {
            await using var phone = await SignedIn();
            Assert.Contains("Pending Payment", phone.Do("tap Status"));
            var active = phone.Do("tap Active");
            Assert.Equal(2, active.Split('\n').Count(l => l.Contains("- Active | Central Tower Car Park")));

            phone.Do("tap ImgDropDownLeft");
            var pending = phone.Do("tap Pending Payment");
            Assert.Contains("Tap the add button to add a season pass.", pending);
            Assert.DoesNotContain("- Active |", pending);
        }

        [Fact]
        public async Task An_operator_shows_its_own_car_parks_on_the_list_and_the_map_with_their_passes_and_contact()
        {
            await using var phone = await SignedIn();
            Assert.Contains("Metro Parking Management | Riverside Property Services", phone.Do("tap RightHeaderIcon"));
            var riverside = phone.Do("tap Riverside Property Services");
            Assert.Contains("- Riverside Mall Car Park", riverside);
            Assert.DoesNotContain("Central Tower Car Park", riverside);

            var passes = phone.Do("tap Riverside Mall Car Park");
            Assert.Contains("- Weekly Public Pass | [Buy]", passes);
            Assert.Contains("- Tenant Courtesy Pass | [Buy]", passes);
            Assert.Contains("- Central Tower Car Park", phone.Do("tap All"));
            Assert.Contains("(pin) Riverside Mall Car Park", phone.Do("tap RightHeaderIcon"));
            phone.Do("tap Riverside Mall Car Park");
            phone.Do("tap Contact");
            Assert.Contains("(opened) dial +60327654321", phone.Do("tap +60327654321"));
            Assert.Contains("- Tenant Courtesy Pass | [Buy]", phone.Do("tap Public Pass"));
        }

        [Fact]
        public async Task A_public_pass_is_bought_with_terms_and_a_form_with_attachments_and_then_waits_for_its_payment()
        {
            await using var phone = await SignedIn();
            string letter = Path.Combine(Path.GetTempPath(), "company-letter.pdf");
            File.WriteAllText(letter, "%PDF-1.4\n% company letter\n");

            phone.Do("tap RightHeaderIcon");
            phone.Do("tap Metro Parking Management");
            phone.Do("tap Central Tower Car Park");
            Assert.Contains("Monthly Public Pass", phone.Do("tap Buy"));
            phone.Do("type TOTAL PASSES TO PURCHASE=1");
            phone.Do("type FULL NAME=Aina Rahman");
            phone.Do("type ADDRESS=12 Jalan Ampang");
            Assert.Contains("- B1 South", phone.Do("tap Confirm"));
            // 120 contract + 10 admin + 5 card fee, taxed at 8% (10.80), plus the 50 deposit.
            Assert.Contains("RM 195.80", phone.Do("tap B1 North"));

            Assert.Contains("(web) Season pass terms", phone.Do("tap Confirm"));
            phone.Do("tap cbAcceptTerms");
            Assert.Contains("COMPANY INFORMATION", phone.Do("tap Confirm"));
            phone.Do("type Company registration no.=202601234567");
            phone.Do("tap icn_attachment.png");
            phone.Do("file " + letter);
            phone.Do("wait 2");
            Assert.Contains("Company letter | company-letter.pdf", phone.Do("screen"));

            Assert.Contains("SEASON PASS HOLDER INFORMATION", phone.Do("tap Next"));
            phone.Do("tap icn_org_down.png");
            phone.Do("tap +60");
            phone.Do("type User Mobile Number=123456789");
            phone.Do("type IC / passport no.=9001011234");
            phone.Do("type Car Plate Number=wxy 1234");
            Assert.Contains("This car plate number has already been entered.", phone.Do("tap Submit"));
            phone.Do("tap OK");
            phone.Do("type Car Plate Number=VAB 2026");
            Assert.Contains("Do you want to submit the application?", phone.Do("tap Submit"));
            var detail = phone.Do("tap Yes");
            Assert.Contains("== SeasonPassDetailPage ==", detail);
            Assert.Contains("[Pay Now]", detail);

            Assert.Contains("- Pending Payment | Central Tower Car Park | Public Pass", phone.Do("back"));
            lock (phone.State.Gate)
            {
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
            phone.Do("tap RightHeaderIcon");
            phone.Do("tap Metro Parking Management");
            phone.Do("tap Company");
            phone.Do("type COMPANY ID=XYZ999");
            phone.Do("type TOTAL PASSES TO PURCHASE=2");
            Assert.Contains("The company ID is invalid.", phone.Do("tap Next"));
            phone.Do("tap OK");

            phone.Do("type COMPANY ID=NWT001");
            Assert.Contains("Northwind Trading", phone.Do("tap Next"));
            phone.Do("tap Confirm");
            Assert.Contains("RM 445.60", phone.Do("tap B1 South"));

            Assert.Contains("Contract Cycle", phone.Do("tap 1"));
            phone.Do("tap 3");
            phone.Do("type EntGroupPassCount=6");
            // 6 passes at the 130 tier for 3 cycles (390 each) + 20 admin, taxed at 8%, plus 6 × 50 deposit.
            var priced = phone.Do("tap Calculate");
            Assert.Contains("RM 390.00", priced);
            Assert.Contains("RM 2848.80", priced);
            Assert.Contains("[Confirm]", priced);
        }

        [Fact]
        public async Task A_member_asking_for_several_passes_enrolls_and_the_join_request_is_made()
        {
            await using var phone = await SignedIn("91234567", "Secret456", "Singapore (+65)");
            lock (phone.State.Gate)
                phone.State.FindUserGroup(1).MemberUserIds.Remove(2);

            phone.Do("tap RightHeaderIcon");
            phone.Do("tap Metro Parking Management");
            phone.Do("tap Company");
            phone.Do("type COMPANY ID=NWT001");
            phone.Do("type TOTAL PASSES TO PURCHASE=2");
            phone.Do("tap Next");
            phone.Do("tap Confirm");
            Assert.Contains("You are not an admin of Northwind Trading.", phone.Do("tap B1 North"));
            var joined = phone.Do("tap Enroll as company admin");
            Assert.Contains("== SeasonPassContainerPage ==", joined);
            Assert.Contains("New Application", joined);
            lock (phone.State.Gate)
                Assert.Contains(phone.State.PassApprovals, a => a.UserId == 2 && a.ApprovalType == 1 && a.Status == 2 && a.FloorId == 111);
        }

        [Fact]
        public async Task A_free_pass_is_completed_without_a_payment()
        {
            await using var phone = await SignedIn();
            phone.Do("tap RightHeaderIcon");
            phone.Do("tap Riverside Property Services");
            phone.Do("tap Riverside Mall Car Park");
            Assert.Contains("Tenant Courtesy Pass", phone.Do("tap Buy #2"));
            phone.Do("type TOTAL PASSES TO PURCHASE=1");
            phone.Do("type FULL NAME=Aina Rahman");
            phone.Do("type ADDRESS=12 Jalan Ampang");
            Assert.Contains("RM 0.00", phone.Do("tap Confirm"));

            var done = phone.Do("tap Confirm");
            Assert.Contains("Your season pass application for Riverside Mall Car Park has been submitted.", done);
            Assert.Contains("- Active | Riverside Mall Car Park | Public Pass", done);
        }
    }
}
