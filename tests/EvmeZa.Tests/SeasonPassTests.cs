/*
 * Checks season pass pricing, the duplicate plate check, the buttons an application's status
 * allows, and how validity and termination work, all through the app's own model and HTTP client.
 * Each test starts its own server signed in as user 1, so purchases and terminations don't carry
 * over between tests. Purchases go from GetPurchaseSummaryData into a PurchasePassRequestObj and
 * then to PurchaseSeasonPass. The invoice ID in the reply is the handle for looking up the
 * application afterwards. The helpers build the purchase requests and run the plate and
 * manage-pass calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// The season pass rules: pricing by charge tier, quantity and advance cycles, the duplicate
    /// plate check, the buttons an application's status allows, and pass validity and termination.
    /// Seed (seed.seasonpass.json): rate 1 "Monthly Public Pass" at lot 11 (tiers 1–2 at 120, 3–5 at
    /// 110; deposit 50, admin 10, card fee 5, tax 8%), rate 2 the Northwind Trading company pass
    /// (tiers 1–5 at 150, 6–20 at 130; 10 passes available, up to 3 cycles ahead), rate 4 a free
    /// monthly pass at lot 21. User 1 holds public pass 1 (approval 1, plate WXY1234) and group
    /// approval 2 (passes 2 and 3).
    /// </summary>
    public class SeasonPassTests
    {
        [Fact]
        public async Task The_summary_prices_by_charge_tier_quantity_and_advance_cycles()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // Two public passes fall in the 1–2 tier at 120 each.
            var two = await SeasonPassModel.GetPurchaseSummaryData(PublicPass(quantity: 2));
            Assert.Equal(0, two.responseCode);
            // 2 × 120 contract + 10 admin + 2 × 5 card = 260 taxed at 8% (20.80), plus 2 × 50 deposit.
            Assert.Equal(240, two.paymentDetails.totalContractFee);
            Assert.Equal(20.8, two.paymentDetails.totalTax, 2);
            Assert.Equal(380.8, two.paymentDetails.totalAfterTax, 2);

            var three = await SeasonPassModel.GetPurchaseSummaryData(PublicPass(quantity: 3));
            // Three passes move to the 3–5 tier: 3 × 110 = 330.
            Assert.Equal(330, three.paymentDetails.totalContractFee);
            Assert.Equal(3, three.paymentDetails.quantity);

            var beyondTiers = await SeasonPassModel.GetPurchaseSummaryData(PublicPass(quantity: 6));
            // Six passes go past the last public tier (up to 5), and the summary refuses them with
            // code 11.
            Assert.Equal(11, beyondTiers.responseCode);

            // A company group pass: 6 passes at the 130 tier, paid 3 cycles ahead.
            var group = await SeasonPassModel.GetPurchaseSummaryData(CompanyPass(userGroupId: 1, quantity: 6, cycles: 3));
            Assert.Equal(0, group.responseCode);
            // 6 × 130 × 3 = 2340: the tier price times the quantity times the cycles paid ahead.
            Assert.Equal(6 * 130 * 3, group.paymentDetails.totalContractFee);
            Assert.Equal(3, group.userGroupSetting.advancedPaymentCycle);

            // Eleven passes exceed the group's 10 available and get code 10. Four cycles exceed
            // its 3-cycle limit and get InvalidRequest.
            Assert.Equal(10, (await SeasonPassModel.GetPurchaseSummaryData(CompanyPass(userGroupId: 1, quantity: 11, cycles: 1))).responseCode);
            Assert.Equal((int)HttpResultCode.InvalidRequest, (await SeasonPassModel.GetPurchaseSummaryData(CompanyPass(userGroupId: 1, quantity: 2, cycles: 4))).responseCode);
            // Contoso Foods' company setting has expired.
            Assert.Equal(22, (await SeasonPassModel.GetPurchaseSummaryData(CompanyPass(userGroupId: 2, quantity: 1, cycles: 1))).responseCode);
        }

        [Fact]
        public async Task A_plate_held_by_a_pass_of_the_lot_is_a_duplicate()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // "wxy 1234" matches pass 1's WXY1234 at lot 11 despite the case and the space.
            Assert.False(await PlatesAreFree(11, "wxy 1234"));
            // One held plate in the list makes the whole answer false, even though ABC1 alone is
            // free.
            Assert.False(await PlatesAreFree(11, "ABC1", "SGX4821K"));
            // Plates are held only for their own lot, so the same plate is free at lot 21.
            Assert.True(await PlatesAreFree(21, "WXY1234"));
            Assert.True(await PlatesAreFree(11, "ABC1"));
            // The pass's own plate is no duplicate when that pass is edited.
            Assert.True(await PlatesAreFree(11, 1, "WXY1234"));
        }

        [Fact]
        public async Task The_status_decides_the_buttons_of_an_application()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // The active public pass allows reporting and terminating a lost card, but not
            // managing passes or paying.
            var publicPass = await SeasonPassModel.Instance.GetPassDataWithApprovalId(1);
            Assert.Equal((int)PassApprovalStatus.Active, publicPass.approvalStatus);
            Assert.True(publicPass.isAllowReportLossCard);
            Assert.True(publicPass.isAllowTerminateLossCard);
            Assert.False(publicPass.isAllowManageSeasonPass);
            Assert.False(publicPass.isShowPayButton);

            // The group application allows managing its passes but not reporting a lost card.
            var groupPass = await SeasonPassModel.Instance.GetPassDataWithApprovalId(2);
            Assert.True(groupPass.isAllowManageSeasonPass);
            Assert.False(groupPass.isAllowReportLossCard);

            // A new purchase waits for its payment: pay, invoice and cancel, nothing else.
            var summary = await SeasonPassModel.GetPurchaseSummaryData(PublicPass(quantity: 1));
            // The purchase comes from the one-pass summary, and its invoice ID is the handle for
            // the rest of the test.
            var purchase = await SeasonPassModel.PurchaseSeasonPass(new PurchasePassRequestObj(summary) { name = "Aina Rahman" });
            Assert.Equal(0, purchase.Code);
            int invoiceId = JsonConvert.DeserializeObject<PaymentDataReturnObj>(purchase.JsonData.ToString()).invoiceId.Value;
            var pending = await SeasonPassModel.Instance.GetPassDataWithInvoiceId(invoiceId);
            Assert.Equal((int)PassApprovalStatus.PendingPayment, pending.approvalStatus);
            Assert.True(pending.isShowPayButton);
            Assert.True(pending.isShowInvoiceButton);
            Assert.False(pending.isAllowTerminateLossCard);
            // Nothing has been paid yet, so the payment status check answers false.
            Assert.False(await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(invoiceId));

            // An offline proof: payment pending verification, the application awaits approval.
            using (var form = new MultipartFormDataContent())
            {
                // The proof is sent as a multipart form with the document in the supportDocument
                // field.
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("bank slip")), "supportDocument", "image.jpeg");
                var update = await TTHttp.Instance.PUT(TTHttpURL.urlUpdatePurchasePayment.Replace("{invoiceId}", invoiceId.ToString()), form);
                Assert.Equal((int)PassApprovalStatus.PendingApprove, (int)((JObject)update.JsonData)["approvalStatus"]);
            }
            var proofSent = await SeasonPassModel.Instance.GetPassDataWithInvoiceId(invoiceId);
            Assert.False(proofSent.isShowPayButton);
            // Once a proof is sent the application can no longer be cancelled, so the cancel
            // answers a non-zero code.
            var cancel = await TTHttp.Instance.PUT(TTHttpURL.urlCancelPassPurchase.Replace("{approvalId}", proofSent.id.ToString()), true, null);
            Assert.NotEqual(0, cancel.Code);

            // An unpaid one can be cancelled, and then shows no button.
            var second = await SeasonPassModel.PurchaseSeasonPass(new PurchasePassRequestObj(summary));
            int secondInvoice = JsonConvert.DeserializeObject<PaymentDataReturnObj>(second.JsonData.ToString()).invoiceId.Value;
            int secondApproval = (await SeasonPassModel.Instance.GetPassDataWithInvoiceId(secondInvoice)).id;
            Assert.Equal(0, (await TTHttp.Instance.PUT(TTHttpURL.urlCancelPassPurchase.Replace("{approvalId}", secondApproval.ToString()), true, null)).Code);
            var cancelled = await SeasonPassModel.Instance.GetPassDataWithApprovalId(secondApproval);
            // After the cancel the application is userCancelled and shows neither the pay nor the
            // invoice button.
            Assert.Equal((int)PassApprovalStatus.userCancelled, cancelled.approvalStatus);
            Assert.False(cancelled.isShowPayButton);
            Assert.False(cancelled.isShowInvoiceButton);
        }

        [Fact]
        public async Task A_free_pass_is_valid_for_its_cycle_and_a_terminated_one_to_the_end_of_the_current_cycle()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var today = DateTime.UtcNow.Date;

            // Rate 4 is the free monthly pass at lot 21, floor 211, so the summary totals 0.
            var post = new PurchaseInvoicePOSTObj { locationId = 2, buildingId = 2, floorId = 211, lotId = 21, parkingRateId = 4, Quantity = 1 };
            var summary = await SeasonPassModel.GetPurchaseSummaryData(post);
            Assert.Equal(0, summary.paymentDetails.totalAfterTax);
            var purchase = await SeasonPassModel.PurchaseSeasonPass(new PurchasePassRequestObj(summary));
            int invoiceId = JsonConvert.DeserializeObject<PaymentDataReturnObj>(purchase.JsonData.ToString()).invoiceId.Value;

            // A zero fee is paid at once: the public pass is active from today for one month.
            Assert.True(await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(invoiceId));
            var application = await SeasonPassModel.Instance.GetPassDataWithInvoiceId(invoiceId);
            Assert.True(application.isZeroFee);
            Assert.Equal((int)PassApprovalStatus.Active, application.approvalStatus);
            var pass = await GroupPass(application.id);
            var passId = (int)pass["seasonPassId"];
            Assert.Equal(today, (DateTime)pass["startDate"]);
            // One monthly cycle ends the day before the same day next month, as
            // AddMonths(1).AddDays(-1) gives from today.
            Assert.Equal(today.AddMonths(1).AddDays(-1), (DateTime)pass["endDate"]);

            // Seeded pass 2 started 2026-12-01 and is paid to 2027-02-28 (three monthly cycles).
            var terminate = await TTHttp.Instance.PUT(TTHttpURL.urlTerminatePass, true,
                JsonConvert.SerializeObject(new Dictionary<string, object> { { "ids", new List<int> { passId, 2 } }, { "terminateReasonOption", 1 }, { "terminateReason", null } }));
            Assert.Equal(0, terminate.Code);

            var ended = await GroupPass(application.id);
            // The new pass waits for termination but keeps its end date, because its only cycle is
            // the current one.
            Assert.Equal((int)UsedSeasonPassStatus.PendingTerminate, (int)ended["status"]);
            Assert.Equal(today.AddMonths(1).AddDays(-1), (DateTime)ended["endDate"]);

            var start = new DateTime(2026, 12, 1);
            var cycleEnd = start;
            // Steps whole months from the seeded start until the cycle end passes today. The day
            // before is the end of the current cycle.
            while (cycleEnd <= today)
                cycleEnd = cycleEnd.AddMonths(1);
            // The expected end is that cycle end or the paid-through end, whichever comes first.
            var expected = cycleEnd.AddDays(-1) < new DateTime(2027, 2, 28) ? cycleEnd.AddDays(-1) : new DateTime(2027, 2, 28);
            var group = (JArray)((JObject)(await TTHttp.Instance.GET(TTHttpURL.urlGetManagePass.Replace("{approvalId}", "2"))).JsonData)["seasonPasses"];
            Assert.Equal(expected, (DateTime)group.First(p => (int)p["seasonPassId"] == 2)["endDate"]);
            // Only pass 2 of group approval 2 was terminated, so the approval is partly
            // terminated.
            Assert.Equal((int)PassApprovalStatus.PartialTerminated, (await SeasonPassModel.Instance.GetPassDataWithApprovalId(2)).approvalStatus);

            // A pass already pending termination can't be terminated again.
            var again = await TTHttp.Instance.PUT(TTHttpURL.urlTerminatePass, true,
                JsonConvert.SerializeObject(new Dictionary<string, object> { { "ids", new List<int> { 2 } }, { "terminateReasonOption", 1 }, { "terminateReason", null } }));
            // Pass 2 already waits for termination, so terminating it again answers a non-zero
            // code.
            Assert.NotEqual(0, again.Code);
        }

        static async Task<JObject> GroupPass(int approvalId)
        {
            var response = await TTHttp.Instance.GET(TTHttpURL.urlGetManagePass.Replace("{approvalId}", approvalId.ToString()));
            // Single() assumes the approval holds exactly one pass, as a one-pass purchase does.
            return (JObject)((JArray)((JObject)response.JsonData)["seasonPasses"]).Single();
        }

        /// <summary>
        /// seasonPassId 0 leaves out no pass from the check, as for a new purchase.
        /// </summary>
        static Task<bool> PlatesAreFree(int lotId, params string[] plates) => PlatesAreFree(lotId, 0, plates);

        static async Task<bool> PlatesAreFree(int lotId, int seasonPassId, params string[] plates)
        {
            var body = new CheckDuplicatePlateCarObj { parkingLotId = lotId, vehicleNos = plates.ToList(), seasonPassId = seasonPassId };
            var response = await TTHttp.Instance.POST(TTHttpURL.urlCheckDuplicateVehicle, true, JsonConvert.SerializeObject(body));
            // Anything but a JSON true counts as not free, including a missing or non-bool answer.
            return response.JsonData is bool free && free;
        }

        /// <summary>
        /// Public pass requests leave AdvancedPaymentCycle at 0, so they are priced for one cycle.
        /// </summary>
        static PurchaseInvoicePOSTObj PublicPass(int quantity) =>
            new PurchaseInvoicePOSTObj { locationId = 1, buildingId = 1, floorId = 111, lotId = 11, parkingRateId = 1, Quantity = quantity };

        /// <summary>
        /// Company pass requests use rate 2 on floor 112 of lot 11.
        /// </summary>
        static PurchaseInvoicePOSTObj CompanyPass(int userGroupId, int quantity, int cycles) =>
            new PurchaseInvoicePOSTObj { userGroupId = userGroupId, locationId = 1, buildingId = 1, floorId = 112, lotId = 11, parkingRateId = 2, Quantity = quantity, AdvancedPaymentCycle = cycles };
    }
}
