/*
 * Checks the company ID lookup, joining a company, pass pricing and a paid purchase by calling the
 * app's own HTTP client and season pass model against a locally started server, signed in as user
 * 1. Each test gets its own server from ProfileTests.StartServerAndLogin and disposes it at the
 * end. So changes made to the server's state inside one test don't reach the others. A test
 * changes that state directly to reach a case, always under the state's Gate lock. It then checks
 * the server's answer through the same requests the purchase pages send.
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
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// The rules the purchase pages rest on, through the app's own calls against the backend: the
    /// company (user group) ID check, joining a company, what one pass costs at its tier and how many
    /// bays a floor has left, and a purchase that makes an application whose form's plate is held once
    /// it is paid. Seed: see SeasonPassTests; floor 211 of lot 21 has 3 bays, Northwind Trading
    /// (NWT001, user 1 its admin, users 1 and 2 members), Contoso Foods (CF002) expired.
    /// </summary>
    public class PurchaseTests
    {
        [Fact]
        public async Task The_company_id_check_answers_the_group_status_and_the_buyers_role()
        {
            // The server is disposed when the test ends, so the group status and member changes
            // below last only for this test.
            await using var server = await ProfileTests.StartServerAndLogin();

            // An unknown ID gives NoRecordFound. CF002, whose company setting has expired, answers
            // 22, the same code the summary gives for that group in SeasonPassTests.
            Assert.Equal((int)HttpResultCode.NoRecordFound, (await CheckGroup("XYZ999")).Code);
            Assert.Equal(22, (await CheckGroup("CF002")).Code);

            // The padded, lower-case ID still finds NWT001, so the lookup ignores the surrounding
            // spaces and the letter case of what the buyer typed.
            var found = await CheckGroup(" nwt001 ");
            Assert.Equal(0, found.Code);
            var company = JsonConvert.DeserializeObject<SPassCompany>(found.JsonData.ToString());
            // User 1 is the group's admin. availablePass and maxAdvancedPaymentCycle match the
            // rate 2 seed (10 passes, up to 3 cycles ahead).
            Assert.True(company.isAdmin);
            Assert.Equal(10, company.availablePass);
            Assert.Equal(3, company.maxAdvancedPaymentCycle);
            // Single() fails unless the group has exactly one location, one building and one lot,
            // so the check also pins down the shape of the answer.
            var lot = company.locations.Single().buildings.Single().lots.Single();
            Assert.Equal(11, lot.id);
            Assert.Equal(2, lot.rates.Single().id);

            // A group whose setting waits (pending approval, payment, payment approval) answers its status.
            foreach (int status in new[] { 11, 21, 23, 24 })
            {
                // The state is shared with the server's request handlers, so changes go through
                // its Gate lock. The next request then sees the new status.
                lock (State(server).Gate)
                    State(server).FindUserGroup(1).Status = status;
                // Each waiting status comes back as the response code itself, not as 0 with data.
                Assert.Equal(status, (await CheckGroup("NWT001")).Code);
            }
        }

        [Fact]
        public async Task A_member_joins_a_company_once()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // User 1 is already a member, so the first join is refused with RecordExist.
            Assert.Equal((int)HttpResultCode.RecordExist, (await Join()).Code);
            // Removing user 1 from the members, under the lock, makes the same join request valid.
            lock (State(server).Gate)
                State(server).FindUserGroup(1).MemberUserIds.Remove(1);

            Assert.Equal(0, (await Join()).Code);
            // The join does not add the member at once. It creates one application of type
            // JoinCompany that waits for approval, listed under the pending-approval filter.
            var request = Assert.Single(await Applications(PassApprovalStatus.PendingApprove));
            Assert.Equal((int)PassApprovalType.JoinCompany, request.approvalType);
            Assert.Equal("Northwind Trading", request.companyName);
            // A second join while the first is still pending is refused again, so a user can't
            // queue duplicate requests.
            Assert.Equal((int)HttpResultCode.RecordExist, (await Join()).Code);
        }

        [Fact]
        public async Task A_summary_prices_one_pass_at_its_tier_for_the_cycles_paid_within_the_bays_left()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // Three passes fall in the 3–5 tier at 110. The advanced contract fee is one pass at
            // that tier for one cycle: 110.
            var three = await SeasonPassModel.GetPurchaseSummaryData(Pass(rateId: 1, lotId: 11, floorId: 111, quantity: 3));
            Assert.Equal(110, three.seasonPassDetails.advancedContractFee);
            // A public pass is paid one cycle at a time, whatever cycles were asked.
            var publicAhead = await SeasonPassModel.GetPurchaseSummaryData(Pass(rateId: 1, lotId: 11, floorId: 111, quantity: 1, cycles: 3));
            // One public pass at 120 with 3 cycles asked still totals 120, since the cycles are
            // ignored.
            Assert.Equal(120, publicAhead.paymentDetails.totalContractFee);

            var group = Pass(rateId: 2, lotId: 11, floorId: 112, quantity: 6, cycles: 3);
            group.userGroupId = 1;
            // Six passes are in the 6–20 tier at 130, paid 3 cycles ahead: 130 × 3 = 390 for one
            // pass.
            Assert.Equal(390, (await SeasonPassModel.GetPurchaseSummaryData(group)).seasonPassDetails.advancedContractFee);
            // An individual company pass is one pass for one cycle.
            group.isIndividual = true;
            // The same request, now marked individual, drops back to 1 pass. That puts it in the
            // 1–5 tier at 150 for one cycle.
            var individual = await SeasonPassModel.GetPurchaseSummaryData(group);
            Assert.Equal(1, individual.paymentDetails.quantity);
            Assert.Equal(150, individual.paymentDetails.totalContractFee);

            // Floor 211 has 3 bays: a rate without tiers sells up to them at its contract fee.
            var weekly = await SeasonPassModel.GetPurchaseSummaryData(Pass(rateId: 3, lotId: 21, floorId: 211, quantity: 3));
            // Three passes on the 3 bays of floor 211 total 105. A fourth pass exceeds the bays
            // left and gets response code 10.
            Assert.Equal(105, weekly.paymentDetails.totalContractFee);
            Assert.Equal(10, (await SeasonPassModel.GetPurchaseSummaryData(Pass(rateId: 3, lotId: 21, floorId: 211, quantity: 4))).responseCode);
        }

        [Fact]
        public async Task A_purchase_waits_for_its_payment_and_once_paid_the_plate_of_its_form_is_held()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // A one-pass public summary feeds the purchase request, so its price and lot come from
            // the server's own answer.
            var summary = await SeasonPassModel.GetPurchaseSummaryData(Pass(rateId: 1, lotId: 11, floorId: 111, quantity: 1));
            var request = new PurchasePassRequestObj(summary)
            {
                name = "Aina Rahman",
                form = new PassAppFormObj
                {
                    companySection = new List<PassAppFormDataObj> { new PassAppFormDataObj() },
                    holderSection = new List<PassAppFormDataObj>
                    {
                        new PassAppFormDataObj { _index = 1, fields = { new PassAppFormDataFieldObj { fieldId = 20001, value = "VAB 2026" } } }
                    }
                }
            };
            // The form's holder section carries the plate "VAB 2026" in field 20001. That field is
            // what the plate check reads once the invoice is paid.
            var purchase = await SeasonPassModel.PurchaseSeasonPass(request);
            int invoiceId = JsonConvert.DeserializeObject<PaymentDataReturnObj>(purchase.JsonData.ToString()).invoiceId.Value;

            // Right after the purchase the application waits for payment and is not yet active.
            Assert.Contains(await Applications(PassApprovalStatus.PendingPayment), p => p.invoiceId == invoiceId);
            Assert.DoesNotContain(await Applications(PassApprovalStatus.Active), p => p.invoiceId == invoiceId);
            // While unpaid, the form's plate is not yet held, so the plate check still answers
            // true (free).
            Assert.Equal(true, (await CheckPlates(11, "vab2026")).JsonData);

            lock (State(server).Gate)
                ParkingServer.SeasonPassEndpoints.Paid(State(server), State(server).PassInvoices.Single(i => i.Id == invoiceId));
            Assert.Equal((int)PassApprovalStatus.Active, (await SeasonPassModel.Instance.GetPassDataWithInvoiceId(invoiceId)).approvalStatus);
            var held = await CheckPlates(11, "vab2026");
            // Once paid, the plate check finds "vab2026" held at lot 11. It matches the form's
            // "VAB 2026" despite the case and the space, and answers RecordExist with no data.
            Assert.Equal((int)HttpResultCode.RecordExist, held.Code);
            Assert.Null(held.JsonData);
        }

        /// <summary>The user's applications of one status, as the Application tab's filter asks for them.</summary>
        static async Task<List<SeasonPassObj>> Applications(PassApprovalStatus status)
        {
            // The status goes in the query string as its integer value.
            var response = await TTHttp.Instance.GET(TTHttpURL.urlGetSeasonPass + "?status=" + (int)status);
            return JsonConvert.DeserializeObject<List<SeasonPassObj>>(response.JsonData.ToString());
        }

        /// <summary>
        /// The ID is put into the URL path as given, untrimmed, so the trimming checked above
        /// happens on the server.
        /// </summary>
        static Task<HttpResponseObj> CheckGroup(string id) =>
            TTHttp.Instance.POST(TTHttpURL.urlCheckUserGroup.Replace("{userGroupId}", id));

        /// <summary>
        /// It always sends the same fixed IDs: company and user group 1 at lot 11, floor 111. So
        /// every call asks for the same join.
        /// </summary>
        static Task<HttpResponseObj> Join() => TTHttp.Instance.POST(TTHttpURL.urlJoinCompany, new Dictionary<string, string>
        {
            { "companyId", "1" }, { "userGroupId", "1" }, { "locationId", "1" }, { "buildingId", "1" }, { "floorId", "111" }, { "lotId", "11" }
        });

        /// <summary>
        /// The plates go as a list in one JSON body for one lot.
        /// </summary>
        static Task<HttpResponseObj> CheckPlates(int lotId, params string[] plates) =>
            TTHttp.Instance.POST(TTHttpURL.urlCheckDuplicateVehicle, true,
                JsonConvert.SerializeObject(new CheckDuplicatePlateCarObj { parkingLotId = lotId, vehicleNos = plates.ToList() }));

        /// <summary>
        /// Location and building IDs come from the lot ID divided by 10 (lot 11 gives 1, lot 21
        /// gives 2). cycles defaults to 0 when not asked.
        /// </summary>
        static PurchaseInvoicePOSTObj Pass(int rateId, int lotId, int floorId, int quantity, int cycles = 0) => new PurchaseInvoicePOSTObj
        {
            locationId = lotId / 10, buildingId = lotId / 10, floorId = floorId, lotId = lotId, parkingRateId = rateId, Quantity = quantity, AdvancedPaymentCycle = cycles
        };

        /// <summary>
        /// Resolves the state object from the server's service container. The tests lock and change
        /// it through this.
        /// </summary>
        static ParkingServer.State State(WebApplication server) => server.Services.GetRequiredService<ParkingServer.State>();
    }
}
