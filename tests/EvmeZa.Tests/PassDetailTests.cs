/*
 * Checks the rules behind the season-pass screens by driving the app's models (ManagePassModel,
 * SeasonPassModel, EditMyPassVM) and TTHttp against a server that ProfileTests.StartServerAndLogin
 * starts and logs into. Each test acts through a model or endpoint, then reads the resulting
 * passes and invoices from the server's state through State(server). It covers termination, the
 * lost-card report and its fee, online payment, giving and freeing group passes, duplicate card
 * numbers, and which My pass edits each user may make.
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
using EvmeZa.Pages.MyPass;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// The rules the pass detail, termination, management and My pass jobs rest on. Seed
    /// (seed.seasonpass.json): user 1 holds public pass 1 (approval 1, card 7000184, rate 1 with a
    /// RM 30 lost pass fee), the Northwind Trading group passes 2 (card 7000203, used by user 2) and
    /// 3 (nobody) of approval 2, and approval 3, a public pass whose invoice 3 is unpaid.
    /// </summary>
    public class PassDetailTests
    {
        [Fact]
        public async Task Terminating_a_pass_ends_it_on_the_expiry_its_detail_announced()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            // The expiry date the detail shows before termination is kept to compare against
            // afterwards.
            var announced = (await Detail(1)).seasonPassDetails.expiryDate;
            Assert.NotNull(announced);

            var model = new ManagePassModel();
            Assert.True(await model.TerminateSelectedPass(new List<int> { 1 }, 2, null));
            var pass = State(server).HeldPasses.Single(p => p.Id == 1);
            // Termination sets the pass's end date to the date the detail had announced. The
            // detail's expiry stays the same and the approval turns PendingTerminate.
            Assert.Equal(announced.Value.Date, pass.EndDate);
            Assert.Equal(announced, (await Detail(1)).seasonPassDetails.expiryDate);
            Assert.Equal((int)PassApprovalStatus.PendingTerminate, (await SeasonPassModel.Instance.GetPassDataWithApprovalId(1)).approvalStatus);

            // Once pending termination, or not the user's own, a pass can't be terminated.
            Assert.False(await model.TerminateSelectedPass(new List<int> { 1 }, 2, null));
            // Pass 99 is none of the user's passes, so the request is refused.
            Assert.False(await model.TerminateSelectedPass(new List<int> { 99 }, 1, null));
        }

        [Fact]
        public async Task A_lost_pass_is_charged_its_rate_fee_and_waits_for_a_new_card()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var fee = await ReportLost(new { approvalId = 1, seasonPassId = 1, isOffline = false });
            Assert.Equal(0, fee.Code);
            // The report answers with an invoice for the rate's lost pass fee. That invoice is
            // still unpaid, and the pass waits for a new card.
            int invoiceId = JsonConvert.DeserializeObject<PaymentDataReturnObj>(fee.JsonData.ToString()).invoiceId.Value;
            Assert.False(await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(invoiceId));
            Assert.Equal(30, State(server).PassInvoices.Single(i => i.Id == invoiceId).Total);
            Assert.Equal((int)UsedSeasonPassStatus.PendingChangeCard, State(server).HeldPasses.Single(p => p.Id == 1).Status);

            // Reported once, a pass can't be reported again; a pass of another application can't
            // be reported under this one.
            Assert.NotEqual(0, (await ReportLost(new { approvalId = 1, seasonPassId = 1, isOffline = false })).Code);
            Assert.NotEqual(0, (await ReportLost(new { approvalId = 1, seasonPassId = 2, isOffline = false })).Code);

            // A rate without a lost pass setting (the free Riverside pass) refuses the report.
            var summary = await SeasonPassModel.GetPurchaseSummaryData(new PurchaseInvoicePOSTObj { locationId = 2, buildingId = 2, floorId = 211, lotId = 21, parkingRateId = 4, Quantity = 1 });
            await SeasonPassModel.PurchaseSeasonPass(new PurchasePassRequestObj(summary));
            var free = State(server).HeldPasses.Single(p => p.LotId == 21);
            Assert.False((await SeasonPassModel.Instance.GetPassDataWithApprovalId(free.ApprovalId)).isAllowReportLossCard);
            Assert.NotEqual(0, (await ReportLost(new { seasonPassId = free.Id, isOffline = false })).Code);
        }

        [Fact]
        public async Task Paying_online_changes_nothing_until_the_invoice_is_paid()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            // Invoice 3 belongs to approval 3, the public pass left unpaid.
            string url = TTHttpURL.urlUpdatePurchasePayment.Replace("{invoiceId}", "3");

            // Asking before the invoice is paid reports no success and leaves the approval at
            // PendingPayment.
            var unpaid = Status(await TTHttp.Instance.PUT(url, null, true));
            Assert.False(unpaid.isSuccess);
            Assert.Equal((int)PassApprovalStatus.PendingPayment, unpaid.approvalStatus);

            // Paid (as only a test may mark it): the public pass is issued, active from today.
            lock (State(server).Gate)
                ParkingServer.SeasonPassEndpoints.Paid(State(server), State(server).PassInvoices.Single(i => i.Id == 3));
            var paid = Status(await TTHttp.Instance.PUT(url, null, true));
            Assert.True(paid.isSuccess);
            Assert.Equal((int)PassApprovalStatus.Active, paid.approvalStatus);
            var pass = State(server).HeldPasses.Single(p => p.ApprovalId == 3);
            // The pass runs from today (UTC) to one day short of a month later. For example, it
            // starts on the 15th and ends on the 14th of next month.
            Assert.Equal((DateTime.UtcNow.Date, DateTime.UtcNow.Date.AddMonths(1).AddDays(-1)), (pass.StartDate, pass.EndDate));
            Assert.False((await SeasonPassModel.Instance.GetPassDataWithApprovalId(3)).isShowPayButton);
        }

        [Fact]
        public async Task A_group_pass_is_given_to_the_user_of_a_phone_number_or_freed()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var model = new ManagePassModel();
            // Loads approval 2's group passes. A stored phone is split into its country key and
            // number.
            Assert.True(await model.GetPassList(2, false));
            Assert.Equal(("+65", "91234567"), (model.SeasonPassList[0].CountryKey, model.SeasonPassList[0].PhoneNum));

            // Clearing the first row's phone frees pass 2. Setting a phone on the second row gives
            // pass 3 to that phone's user.
            model.SeasonPassList[0].PhoneNum = "";
            model.SeasonPassList[1].CountryKey = "+65";
            model.SeasonPassList[1].PhoneNum = "91234567";
            Assert.True(await model.UpdatePassData());

            var passes = State(server).HeldPasses;
            Assert.Null(passes.Single(p => p.Id == 2).UsedById);
            var given = passes.Single(p => p.Id == 3);
            // The phone is stored as country digits plus number without the plus: +65 and 91234567
            // become 6591234567.
            Assert.Equal((2, "Daniel Tan", "6591234567"), (given.UsedById.Value, given.UsedByName, given.UsedByPhone));

            // A stored phone that no country key splits stays as it is when its row is left alone.
            lock (State(server).Gate)
                given.UsedByPhone = "8881234567";
            Assert.True(await model.GetPassList(2, false));
            Assert.Null(model.SeasonPassList[1].PhoneNum);
            Assert.True(await model.UpdatePassData());
            Assert.Equal("8881234567", given.UsedByPhone);
        }

        [Fact]
        public async Task A_card_number_held_in_the_building_is_refused_but_the_pass_keeps_its_own()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var listing = await TTHttp.Instance.GET(TTHttpURL.urlGetManagePassListing, true);
            var vm = new EditMyPassVM { passData = JsonConvert.DeserializeObject<List<MyPassData>>(listing.JsonData.ToString()).Single(p => p.seasonPassId == 1) };

            // A card number held by another pass of the building is refused. The pass's own number
            // and an unused number pass the check.
            Assert.False(await vm.CheckDuplicateCardNo("7000203"));
            Assert.True(await vm.CheckDuplicateCardNo("7000184"));
            Assert.True(await vm.CheckDuplicateCardNo("7001999"));

            // A pass that no longer holds its bay frees its card number.
            State(server).HeldPasses.Single(p => p.Id == 2).Status = (int)UsedSeasonPassStatus.Terminated;
            Assert.True(await vm.CheckDuplicateCardNo("7000203"));
        }

        [Fact]
        public async Task My_pass_allows_each_user_the_edits_of_their_part()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var mine = await MyPasses();
            // The holder of public pass 1 may report a lost card but not change the pass's phone.
            // Group pass 3 does allow its phone to be changed.
            var own = mine.Single(p => p.seasonPassId == 1);
            Assert.True(own.isAllowReportLossCard);
            Assert.False(own.isAllowUpdatePhoneNumber);
            Assert.True(own.IsIndividualPass);
            Assert.True(mine.Single(p => p.seasonPassId == 3).isAllowUpdatePhoneNumber);

            // A plate held by another pass of the lot is refused when the pass is saved.
            var update = new List<UpdatePassRequestModel>
            {
                new UpdatePassRequestModel { id = 1, floorId = own.floorId, newValues = new MyPassNewValue { vehicleNos = new List<string> { "WXY1234", "SGX4821K" } } }
            };
            // Saving pass 1 with a plate another pass of the lot already holds is refused by the
            // server.
            Assert.NotEqual(0, (await TTHttp.Instance.POST(TTHttpURL.urlUpdateManagePass, true, JsonConvert.SerializeObject(update))).Code);

            // The user a group pass is given to sees it, may change its plates but not who holds it.
            string password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("Secret456"))).ToLowerInvariant();
            Assert.True(await TTAuthentication.Instance.LoginAuth("6591234567", password));
            var given = (await MyPasses()).Single();
            Assert.Equal((2, true, false), (given.seasonPassId, given.isAllowUpdateSeasonPassInfo, given.isAllowUpdatePhoneNumber));
        }

        static async Task<List<MyPassData>> MyPasses()
        {
            var listing = await TTHttp.Instance.GET(TTHttpURL.urlGetManagePassListing, true);
            return JsonConvert.DeserializeObject<List<MyPassData>>(listing.JsonData.ToString());
        }

        /// <summary>
        /// The body is any object serialized to JSON, so each call can send only the fields its
        /// case needs.
        /// </summary>
        static Task<HttpResponseObj> ReportLost(object body) =>
            TTHttp.Instance.POST(TTHttpURL.urlMyPassReportLostCard, true, JsonConvert.SerializeObject(body));

        static UpdatePaymentStatusResponse Status(HttpResponseObj response) =>
            JsonConvert.DeserializeObject<UpdatePaymentStatusResponse>(response.JsonData.ToString());

        static async Task<SeasonPassInfo> Detail(int approvalId)
        {
            // The approval id fills the {approvalId} placeholder in the detail URL.
            var response = await TTHttp.Instance.GET(TTHttpURL.urlGetSeasonPassDetail.Replace("{approvalId}", approvalId.ToString()), true);
            return JsonConvert.DeserializeObject<SeasonPassInfo>(response.JsonData.ToString());
        }

        static ParkingServer.State State(WebApplication server) => server.Services.GetRequiredService<ParkingServer.State>();
    }
}
