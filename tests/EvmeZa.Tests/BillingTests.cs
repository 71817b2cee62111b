/*
 * Each test starts the test server with user 1 logged in. It then drives the app's HTTP client
 * (TTHttp) and billing models against the endpoints for unpaid and paid bills, renewals, offline
 * payment proof, receipt search, parking history, PDF export and e-invoices. Server state is only
 * read or changed directly under its Gate lock, for example when a test marks an invoice paid
 * without going through the gateway. The static helpers at the end build request bodies. PaidBills
 * and History also assert a zero result code before deserialising, so tests that expect an error
 * code call TTHttp directly.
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
using EvmeZa.Utils;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// Bills, receipts, e-invoices and parking history of the seeded user 1, against the server
    /// stand-in, through the app's own models and requests.
    /// </summary>
    public class BillingTests
    {
        [Fact]
        public async Task PDFMerger_joins_the_receipts_and_the_invoices_page_by_page()
        {
            // Disposing the server at the end of the test stops it, so each test begins from
            // freshly seeded data.
            await using var server = await ProfileTests.StartServerAndLogin();
            string dir = Directory.CreateTempSubdirectory("evmeza-pdf-").FullName;

            // Receipts 501 and 502 are exported as one PDF; the lines below expect that file to
            // have two pages.
            byte[] receipts = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportParkingRecordReceiptList, true,
                JsonConvert.SerializeObject(new ParseExportReceiptListJSONObject { receiptType = 1, receiptList = new List<int> { 501, 502 }, cultureCode = "en-gb" }));
            // Invoices 103, 104 and 105 are exported as one PDF; the page count below expects
            // three pages.
            byte[] invoices = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportSeasonPassInvoiceList, true,
                JsonConvert.SerializeObject(new ParseExportInvoiceJSONObject { invoiceList = new List<int> { 103, 104, 105 }, cultureCode = "en-gb", exportType = 1 }));
            Assert.NotNull(receipts);
            Assert.NotNull(invoices);

            // The invoices go into the first file and the receipts into the second. MergePDF is
            // expected to keep that order.
            string first = Path.Combine(dir, "TempFile1.pdf"), second = Path.Combine(dir, "TempFile2.pdf"), merged = Path.Combine(dir, "Bills.pdf");
            File.WriteAllBytes(first, invoices);
            File.WriteAllBytes(second, receipts);
            PDFMerger.MergePDF(first, second, merged);

            var reader = new PdfReader(merged);
            // The merge keeps every page: 3 invoice pages plus 2 receipt pages gives 5.
            Assert.Equal(3 + 2, reader.NumberOfPages);
            // Page 1 is the first invoice page, and page 4 is the first receipt page (3 invoice
            // pages + 1). Together they show the invoices come first. The raw content stream is
            // decoded as Latin-1 because it is bytes, not text.
            Assert.Contains("TAX INVOICE", Encoding.Latin1.GetString(reader.GetPageContent(1)));
            Assert.Contains("PARKING RECEIPT", Encoding.Latin1.GetString(reader.GetPageContent(4)));
            // The reader is closed explicitly because it is not wrapped in a using block.
            reader.Close();

            // Nothing of another user, and nothing unpaid, is exported.
            Assert.Null(await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportSeasonPassInvoiceList, true,
                JsonConvert.SerializeObject(new ParseExportInvoiceJSONObject { invoiceList = new List<int> { 101 }, exportType = 1 })));
        }

        [Fact]
        public async Task Unpaid_bills_come_grouped_and_only_bills_of_one_rate_renew_together()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // Unpaid bills come back split into the user's own bills and the bills of company user
            // groups.
            var unpaid = await TTHttp.Instance.POST(TTHttpURL.urlUnpaidBill, true);
            var bills = JsonConvert.DeserializeObject<prBillv2>(unpaid.JsonData.ToString());
            // The ids are sorted before comparing, so the test does not depend on the order the
            // server sends them in.
            Assert.Equal(new[] { 101, 102, 110 }, bills.userBills.Select(b => b.id).OrderBy(x => x));
            // The single company bill belongs to user group 7, and its only rate carries two
            // season passes. The group renewal later in this test sends that whole object back
            // unchanged.
            Assert.Equal(7, bills.companyBills.Single().userGroupId);
            Assert.Equal(2, bills.companyBills.Single().userGroupRates.Single().renewSeasonPasses.Count);

            // Bills 101 and 110 are expected to be refused together, which the test name ties to
            // their having different rates.
            var mixed = await Renew(101, 110);
            Assert.Equal((int)HttpResultCode.InvalidRequest, mixed.Code);

            // Bills 101 and 102 are accepted together. The reply carries an invoice id and a
            // gateway URL under the server's base address.
            var sameRate = await Renew(101, 102);
            Assert.Equal(0, sameRate.Code);
            var payment = JsonConvert.DeserializeObject<PaymentDataReturnObj>(sameRate.JsonData.ToString());
            Assert.StartsWith(TTHttp.SERVER_BASE + "/gateway/pay?ref=", payment.url);

            // A proof sent offline leaves the bills waiting for the office, and they can't be renewed again meanwhile.
            var offline = new OfflinePaymentRequestObj
            {
                invoiceId = payment.invoiceId.Value, invoiceType = 1, offlinePaymentMode = 6, paymentMethod = 1,
                itemAttachment = new OfflinePaymentRequestAttachmentObj { userId = 1, companyId = 1, fileName = "slip.pdf", data = Convert.ToBase64String(new byte[] { 1, 2, 3 }) }
            };
            // Sending the proof uses the invoice id from the renewal just above. It returns code 0
            // while leaving the bills unpaid.
            var sent = await TTHttp.Instance.PUT(TTHttpURL.urlUpdatePassRenewalOffline, true, JsonConvert.SerializeObject(offline));
            Assert.Equal(0, sent.Code);
            bills = JsonConvert.DeserializeObject<prBillv2>((await TTHttp.Instance.POST(TTHttpURL.urlUnpaidBill, true)).JsonData.ToString());
            Assert.True(bills.userBills.Single(b => b.id == 101).IsPendingOfflinePaymentVerification);
            // Once bill 101 waits for verification, the same pair that renewed a moment ago is
            // refused.
            Assert.Equal((int)HttpResultCode.InvalidRequest, (await Renew(101, 102)).Code);

            // The group's bill is renewed alone, and once its invoice is paid it is a paid company renewal.
            var group = await TTHttp.Instance.POST(TTHttpURL.urlRenewSeasonPassGroup, true,
                JsonConvert.SerializeObject(new GroupBillRenewalRequestObj { seasonPassGroup = bills.companyBills.Single() }));
            // The group renewal's invoice id is the handle used to pay it directly on the server
            // state.
            int groupInvoice = JsonConvert.DeserializeObject<PaymentDataReturnObj>(group.JsonData.ToString()).invoiceId.Value;
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            // Marking the invoice paid bypasses the gateway. Gate is held because the server's
            // request handlers share this state.
            lock (state.Gate)
                state.PayBillInvoice(groupInvoice, DateTime.UtcNow);

            bills = JsonConvert.DeserializeObject<prBillv2>((await TTHttp.Instance.POST(TTHttpURL.urlUnpaidBill, true)).JsonData.ToString());
            Assert.Empty(bills.companyBills);
            // Empty start and end dates with offset 0 fetch the first page of paid bills with no
            // date filter.
            var paid = await PaidBills("", "", 0);
            // The newly paid group invoice is first in the list, since paid bills come newest
            // first, and it is flagged as a company renewal.
            Assert.True(paid.First().IsCompanyRenewalBill);
            Assert.Equal(324, paid.First().total);
        }

        [Fact]
        public async Task Paid_bills_filter_by_payment_day_and_come_newest_first()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // With no date filter the three seeded paid bills come in payment order, newest first:
            // 103, then 105, then 104.
            Assert.Equal(new[] { 103, 105, 104 }, (await PaidBills("", "", 0)).Select(b => b.id));

            string from = TTDateTime.ConvertToAPIStr(DateTime.UtcNow.Date.AddDays(-13));
            string to = TTDateTime.ConvertToAPIStr(DateTime.UtcNow.Date.AddDays(-3));
            // The window from 13 to 3 days ago keeps 103 and 105, which means bill 104 was paid
            // outside it.
            Assert.Equal(new[] { 103, 105 }, (await PaidBills(from, to, 0)).Select(b => b.id));

            // Past the last page the server has no record.
            var beyond = await TTHttp.Instance.POST(TTHttpURL.urlPaidBill, true,
                JsonConvert.SerializeObject(new Dictionary<string, string> { { "startDate", "" }, { "endDate", "" }, { "viewLimitOffset", "3" } }));
            // Past the end, the server answers NoRecordFound instead of an empty list. A caller
            // paging through bills has to treat that code as the end of the data.
            Assert.Equal((int)HttpResultCode.NoRecordFound, beyond.Code);
        }

        [Fact]
        public async Task A_receipt_search_takes_a_plate_a_card_of_10_or_16_digits_or_a_receipt_number()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var model = new TransactionReceiptModel();

            // The lowercase plate still finds receipt 505, so plate matching ignores case.
            Assert.True(await model.GetSearchResult(Search(new ReceiptSearchRequestModel { vehicleNo = "vbn5678" })));
            Assert.Equal(505, model.pReceiptSearchResult.Single().id);

            // A 10-digit card number is accepted. The 16-digit one on the next line matches
            // receipt 501.
            Assert.True(await model.GetSearchResult(Search(new ReceiptSearchRequestModel { cardNumber = "6221508912" })));
            Assert.True(await model.GetSearchResult(Search(new ReceiptSearchRequestModel { cardNumber = "4111222233334444" })));
            Assert.Equal(501, model.pReceiptSearchResult.Single().id);
            // The receipt number is also matched regardless of case. Receipt 502 is the one with a
            // validated e-invoice request.
            Assert.True(await model.GetSearchResult(Search(new ReceiptSearchRequestModel { invoiceNo = "r26-0000502" })));
            Assert.True(model.pReceiptSearchResult.Single().isValidatedEInvoiceRequest);

            // Card numbers of 9, 11, 15 and 17 digits, and a 10-character number containing
            // letters, are each refused.
            foreach (string card in new[] { "622150891", "62215089123", "411122223333444", "41112222333344445", "62215089AB" })
            {
                var refused = await TTHttp.Instance.POST(TTHttpURL.urlSearchReceiptRecord, true, Search(new ReceiptSearchRequestModel { cardNumber = card }));
                Assert.Equal((int)HttpResultCode.InvalidRequest, refused.Code);
            }
            // Only one search key may be given. A plate plus a receipt number is refused even
            // though each would match alone.
            var twoKeys = await TTHttp.Instance.POST(TTHttpURL.urlSearchReceiptRecord, true, Search(new ReceiptSearchRequestModel { vehicleNo = "WXY1234", invoiceNo = "R26-0000501" }));
            Assert.Equal((int)HttpResultCode.InvalidRequest, twoKeys.Code);

            // With no match, GetSearchResult returns false and leaves the result list empty rather
            // than keeping the previous hits.
            Assert.False(await model.GetSearchResult(Search(new ReceiptSearchRequestModel { vehicleNo = "NONE1" })));
            Assert.Empty(model.pReceiptSearchResult);
        }

        [Fact]
        public async Task History_filters_by_day_type_and_building()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // With no filters all four records come back in the server's own order, 503, 501, 502,
            // 504, which the test keeps unsorted.
            Assert.Equal(new[] { 503, 501, 502, 504 }, await History("", "", "", null));
            // The rate type filter is a string: "2" keeps records 503 and 504, "1" keeps 501 and
            // 502.
            Assert.Equal(new[] { 503, 504 }, await History("", "", "2", null));
            Assert.Equal(new[] { 501, 502 }, await History("", "", "1", null));
            // Only record 502 is in building 2. An empty building list, as the History helper
            // sends for null, applies no building filter.
            Assert.Equal(new[] { 502 }, await History("", "", "", new List<int> { 2 }));

            string from = TTDateTime.ConvertToAPIDateStr(DateTime.UtcNow.Date.AddDays(-6));
            string to = TTDateTime.ConvertToAPIDateStr(DateTime.UtcNow.Date.AddDays(-2));
            // The history filter takes date-only strings, unlike the paid bill filter above. The
            // window from 6 to 2 days ago keeps 501 and 502.
            Assert.Equal(new[] { 501, 502 }, await History(from, to, "", null));

            var buildings = await TTHttp.Instance.GET(TTHttpURL.urlGetAvailableBuildingList, true);
            // The buildings the user can filter by are 1 and 2.
            Assert.Equal(new[] { 1, 2 }, JsonConvert.DeserializeObject<List<GetAvailableBuildingListReturnValue>>(buildings.JsonData.ToString()).Select(b => b.buildingId));
        }

        [Fact]
        public async Task An_e_invoice_request_submits_the_receipt_and_a_validated_one_downloads()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            byte[] document = await EInvoiceInfoModel.Instance.GetEInvoiceDocument("EINV7Q2K9X104");
            // A known e-invoice code returns the document bytes, which begin with the PDF
            // signature. An unknown code gives null rather than throwing.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(document, 0, 4));
            Assert.Null(await EInvoiceInfoModel.Instance.GetEInvoiceDocument("EINV-NONE"));

            var company = new EInvoiceRequestModel { buyerType = 2, name = "Acme Sdn Bhd", identityId = "202301012345", email = "accounts@acme.example", tinNumber = "IG12345678901" };
            // The invoice id is put into the URL template by string replacement.
            string url = TTHttpURL.urlRequestEInvoice.Replace("{invoiceId}", "103");
            // This company buyer's first TIN is refused and the changed one is accepted. A second
            // request for the same invoice gets RecordExist instead of replacing the first.
            Assert.Equal((int)HttpResultCode.InvalidRequest, (await TTHttp.Instance.POST(url, true, JsonConvert.SerializeObject(company))).Code);
            company.tinNumber = "C12345678901";
            Assert.Equal(0, (await TTHttp.Instance.POST(url, true, JsonConvert.SerializeObject(company))).Code);
            Assert.Equal((int)HttpResultCode.RecordExist, (await TTHttp.Instance.POST(url, true, JsonConvert.SerializeObject(company))).Code);

            var bill = (await PaidBills("", "", 0)).Single(b => b.id == 103);
            // The paid bill now carries the e-invoice status Request, and viewing it returns the
            // buyer name that was submitted.
            Assert.Equal((int)EnumEInvoiceStatus.Request, bill.eInvoiceSetting.eInvoiceStatus);
            var view = await TTHttp.Instance.GET(TTHttpURL.urlViewEInvoice.Replace("{invoiceId}", "103"), true);
            Assert.Equal("Acme Sdn Bhd", JsonConvert.DeserializeObject<UserEInvoiceInfo>(view.JsonData.ToString()).name);

            var casual = new CasualParkingEInvoiceRequestModel { buyerType = 1, name = "Aina Rahman", identityId = "900412105566", email = "aina.rahman@mail.example", parkingEntriesId = 501, parkingRateType = 1 };
            // Casual parking receipts use their own endpoint, which is keyed by the parking entry
            // id and rate type rather than by an invoice id.
            Assert.Equal(0, (await TTHttp.Instance.POST(TTHttpURL.urlRequestCasualParkingEInvoice, true, JsonConvert.SerializeObject(casual))).Code);
            var model = new TransactionReceiptModel();
            Assert.True(await model.GetParkingReceiptList());
            // Afterwards receipt 501 shows as e-invoice requested in the receipt list.
            Assert.True(model.pReceiptData.Single(r => r.id == 501).isEInvoiceRequested);
        }

        [Fact]
        public async Task Renew_mode_lets_only_pass_bills_of_one_rate_go_together_and_a_group_bill_alone()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var model = new ParkingBillModel();
            // The model must load the unpaid bills before renew mode is turned on, because the
            // mode works on the loaded rows.
            Assert.True(await model.getUnpaidBill());
            model.ToggleRenewMode(true);
            // The group's bill is also a row in billUnpaidObjects, so individual bills are picked
            // out by having no companyGroupInfo.
            pBill Bill(int id) => model.billUnpaidObjects.Single(b => b.id == id && b.companyGroupInfo == null);
            var group = model.billUnpaidObjects.Single(b => b.companyGroupInfo != null);
            // Before anything is ticked, every row can be picked.
            Assert.All(model.billUnpaidObjects, b => Assert.True(b.isEnable));

            Bill(101).isChecked = true;
            // Ticking bill 101 narrows the choice to bills of the same rate. Bill 102 stays
            // enabled, while bill 110 and the group bill are disabled.
            model.UpdateRenewablePass(Bill(101));
            Assert.True(Bill(102).isEnable);
            Assert.False(Bill(110).isEnable);
            Assert.False(group.isEnable);

            Bill(101).isChecked = false;
            // Unticking and passing null restores the unrestricted state before the group is
            // tried.
            model.UpdateRenewablePass(null);
            group.isChecked = true;
            model.UpdateRenewablePass(group);
            // Ticking the group bill disables and unticks every other row, so a group bill is
            // renewed alone.
            Assert.All(model.billUnpaidObjects.Where(b => b != group), b => Assert.False(b.isEnable || b.isChecked));

            // Bills whose offline payment waits for the office stay listed, marked, and can't be picked.
            int invoiceId = JsonConvert.DeserializeObject<PaymentDataReturnObj>((await Renew(101, 102)).JsonData.ToString()).invoiceId.Value;
            Assert.True(await model.UpdateOfflineRenewPassStatus(invoiceId, 1, 1, null));
            // The list is reloaded with renew mode off and renew mode is entered again afterwards,
            // as at the start of the test.
            model.ToggleRenewMode(false);
            Assert.True(await model.getUnpaidBill());
            model.ToggleRenewMode(true);
            // A row awaiting offline verification shows that text in place of its date and is
            // disabled. Bill 110, with a different rate, is still pickable.
            Assert.Equal("Pending Payment Verification", Bill(101).strDate);
            Assert.False(Bill(101).isEnable);
            Assert.True(Bill(110).isEnable);
        }

        [Fact]
        public async Task A_renewal_invoice_is_known_to_the_payment_status_and_e_invoice_endpoints()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var unpaid = JsonConvert.DeserializeObject<prBillv2>((await TTHttp.Instance.POST(TTHttpURL.urlUnpaidBill, true)).JsonData.ToString());
            var group = await TTHttp.Instance.POST(TTHttpURL.urlRenewSeasonPassGroup, true,
                JsonConvert.SerializeObject(new GroupBillRenewalRequestObj { seasonPassGroup = unpaid.companyBills.Single() }));
            int invoiceId = JsonConvert.DeserializeObject<PaymentDataReturnObj>(group.JsonData.ToString()).invoiceId.Value;

            // The gateway has not paid it: the payment can't be confirmed.
            Assert.False(await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(invoiceId));
            Assert.False(await new ParkingBillModel().UpdateRenewPassStatus(invoiceId));

            var state = server.Services.GetRequiredService<ParkingServer.State>();
            lock (state.Gate)
                state.PayBillInvoice(invoiceId, DateTime.UtcNow);
            Assert.True(await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(invoiceId));
            // After the invoice is paid on the server state, both checks report true for the same
            // invoice id.
            Assert.True(await new ParkingBillModel().UpdateRenewPassStatus(invoiceId));

            var setting = await SeasonPassModel.Instance.GetSPEInvoiceRequestSetting(invoiceId);
            Assert.Equal(1, setting.isEInvoiceEnable);
            // The operator listing holds just the group's parking operator company name.
            Assert.Equal(new[] { unpaid.companyBills.Single().parkingOperatorCompany.name }, setting.operatorListing);
            // An invoice id that does not exist gives a null setting rather than a disabled one.
            Assert.Null(await SeasonPassModel.Instance.GetSPEInvoiceRequestSetting(invoiceId + 100));
        }

        /// <summary>
        /// Posts the given season pass ids as one renewal request and returns the raw reply, so
        /// callers can check error codes.
        /// </summary>
        static Task<HttpResponseObj> Renew(params int[] ids) =>
            TTHttp.Instance.POST(TTHttpURL.urlRenewSeasonPass, true, JsonConvert.SerializeObject(new RenewalRequestObj { seasonPassIds = ids.ToList() }));

        /// <summary>
        /// Fetches one page of paid bills. It asserts code 0, so it cannot be used where
        /// NoRecordFound is expected.
        /// </summary>
        static async Task<List<pBill>> PaidBills(string startDate, string endDate, int offset)
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlPaidBill, true, JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "startDate", startDate }, { "endDate", endDate }, { "viewLimitOffset", offset.ToString() }
            }));
            Assert.Equal(0, response.Code);
            return JsonConvert.DeserializeObject<List<pBill>>(response.JsonData.ToString());
        }

        /// <summary>
        /// Fetches parking history at offset 0 and returns just the record ids in server order. A
        /// null building list is sent as an empty list.
        /// </summary>
        static async Task<int[]> History(string startDate, string endDate, string rateType, List<int> buildings)
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlGetParkingRecordsListing, true, JsonConvert.SerializeObject(new ParseHistoryJSONObject
            {
                startDate = startDate, endDate = endDate, viewLimitOffset = 0, listBuildingID = buildings ?? new List<int>(), parkingRateType = rateType
            }));
            Assert.Equal(0, response.Code);
            return JsonConvert.DeserializeObject<List<ParkingRecordsReturnValue>>(response.JsonData.ToString()).Select(r => r.id).ToArray();
        }

        /// <summary>
        /// Serialises a receipt search. Fields left unset are the ones the server treats as not
        /// given.
        /// </summary>
        static string Search(ReceiptSearchRequestModel request) => JsonConvert.SerializeObject(request);
    }
}
