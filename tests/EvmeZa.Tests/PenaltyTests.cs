/*
 * Sends penalty requests through TTHttp to a server that ProfileTests.StartServerAndLogin has
 * started and logged in, then checks result codes and returned data. Small static helpers each
 * wrap one request, and Path puts an invoice id into a URL template. The tests follow invoices
 * through creation, payment data, the gateway result and the receipt export. They touch the
 * server's State only to mark an invoice paid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvmeZa.Tests
{
    /// <summary>
    /// The penalty invoice rules the penalty pages report, and paying through the gateway
    /// stand-in, against the server started in-process. Seeded penalties of user 1: 1 and 2 at
    /// building 1, 3 at building 2, 4 locked, 5 with no building, 6 paid (invoice 1001).
    /// </summary>
    public class PenaltyTests
    {
        [Fact]
        public async Task An_invoice_takes_unlocked_unpaid_penalties_of_one_building()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            // Each refusal matches one seeded case: ids 1 and 3 span two buildings, 4 is locked, 5
            // has no building, 6 is already paid, and 99 does not exist.
            Assert.Equal((int)HttpResultCode.PenaltyMultipleBuilding, (await CreateInvoice(1, 3)).Code);
            Assert.Equal((int)HttpResultCode.PenaltyInvoiceLocked, (await CreateInvoice(4)).Code);
            Assert.Equal((int)HttpResultCode.PenaltyNoBuilding, (await CreateInvoice(5)).Code);
            Assert.Equal((int)HttpResultCode.PaymentCompleted, (await CreateInvoice(6)).Code);
            Assert.Equal((int)HttpResultCode.InvalidRequest, (await CreateInvoice(99)).Code);

            var unpaid = await UnpaidPenalties();
            // The unpaid list includes the locked penalty 4 and the building-less penalty 5, but
            // marks only 1 to 3 as payable.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, unpaid.Select(p => p.id));
            Assert.Equal(new[] { 1, 2, 3 }, unpaid.Where(p => p.IsAllowPayment).Select(p => p.id));

            var created = await CreateInvoice(1, 2);
            Assert.Equal(0, created.Code);

            // Until its payment is settled the invoice locks its penalties.
            Assert.Equal((int)HttpResultCode.PenaltyInvoiceLocked, (await CreateInvoice(2)).Code);
            // Neither penalty 1 nor penalty 2 is payable while their invoice is pending.
            Assert.DoesNotContain(await UnpaidPenalties(), p => p.IsAllowPayment && p.id <= 2);
        }

        [Fact]
        public async Task An_unpaid_gateway_answer_frees_the_penalties_and_a_paid_one_pays_them()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var state = server.Services.GetRequiredService<ParkingServer.State>();

            int first = ((JObject)(await CreateInvoice(1, 2)).JsonData).Value<int>("id");
            // The body is empty; the invoice id travels in the URL.
            var payment = await TTHttp.Instance.POST(Path(TTHttpURL.urlGetPenaltyPaymentData, first), true, "");
            var data = JsonConvert.DeserializeObject<PaymentDataReturnObj>(payment.JsonData.ToString());
            // The reference is PEN- followed by the invoice id, so invoice 7 would give ref=PEN-7.
            Assert.EndsWith("/gateway/pay?ref=PEN-" + first, data.url);
            Assert.Equal(first, data.invoiceId);

            // The gateway stand-in never takes the money: the invoice is cancelled.
            Assert.False((bool)(await UpdatePayment(first)).JsonData);
            // After the cancellation penalty 1 is payable again, so a second invoice for 1 and 2
            // can be created.
            Assert.Contains(await UnpaidPenalties(), p => p.id == 1 && p.IsAllowPayment);

            int second = ((JObject)(await CreateInvoice(1, 2)).JsonData).Value<int>("id");
            // Marking the invoice paid in the server's State makes the next update answer true.
            state.MarkPenaltyInvoicePaid(second);
            Assert.True((bool)(await UpdatePayment(second)).JsonData);

            Assert.DoesNotContain(await UnpaidPenalties(), p => p.id <= 2);
            var paid = await TTHttp.Instance.POST(TTHttpURL.urlPaidPenalty, true, null);
            var rows = JsonConvert.DeserializeObject<List<PenaltyPaidObj>>(paid.JsonData.ToString());
            // There is one row per paid penalty: two for the second invoice, then the seeded one
            // of invoice 1001. The first row carries the seeded user's name.
            Assert.Equal(new[] { second, second, 1001 }, rows.Select(r => r.penaltyInvoiceId));
            Assert.Equal("Aina Rahman", rows[0].payBy);

            var receipt = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportPenaltyInvoiceList, true,
                JsonConvert.SerializeObject(new { invoiceList = new[] { second }, cultureCode = "en-gb" }));
            // Latin1 maps each byte to one char, so the PDF signature can be matched as text.
            Assert.StartsWith("%PDF-", Encoding.Latin1.GetString(receipt));
            var reader = new iTextSharp.text.pdf.PdfReader(receipt);
            // Page 1's raw content stream holds the invoice reference and each penalty amount as
            // plain text.
            string pdf = Encoding.Latin1.GetString(reader.GetPageContent(1));
            reader.Close();
            Assert.Contains("PEN-" + second, pdf);
            Assert.Contains("MYR 50.00", pdf);
            Assert.Contains("MYR 30.00", pdf);
        }

        [Fact]
        public async Task Payment_data_is_only_for_a_pending_invoice_and_receipts_only_for_the_users_paid_ones()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            Assert.Equal((int)HttpResultCode.PaymentCompleted, (await PaymentData(1001)).Code);
            Assert.Equal((int)HttpResultCode.NoRecordFound, (await PaymentData(9999)).Code);
            int invoice = ((JObject)(await CreateInvoice(1)).JsonData).Value<int>("id");
            await UpdatePayment(invoice);
            // A cancelled invoice gets the same PaymentCompleted code as a paid one.
            Assert.Equal((int)HttpResultCode.PaymentCompleted, (await PaymentData(invoice)).Code);   // cancelled

            // Both an unpaid invoice and an unknown id give null; only the paid invoice 1001
            // yields a PDF.
            Assert.Null(await Receipt(invoice));
            Assert.Null(await Receipt(9999));
            Assert.StartsWith("%PDF-", Encoding.Latin1.GetString(await Receipt(1001)));
        }

        static Task<HttpResponseObj> PaymentData(int invoiceId) =>
            TTHttp.Instance.POST(Path(TTHttpURL.urlGetPenaltyPaymentData, invoiceId), true, "");

        static Task<byte[]> Receipt(int invoiceId) =>
            TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportPenaltyInvoiceList, true, JsonConvert.SerializeObject(new { invoiceList = new[] { invoiceId } }));

        /// <summary>
        /// Every request uses MYR, the NestedPenalty type and the ParkingAppByUser channel; only
        /// the ids vary.
        /// </summary>
        static Task<HttpResponseObj> CreateInvoice(params int[] ids) =>
            TTHttp.Instance.POST(TTHttpURL.urlCreatePenaltyInvoice, true, JsonConvert.SerializeObject(new CreatePenaltyInvoiceRequestObj
            {
                penaltyIds = ids.ToList(),
                currencySymbol = "MYR",
                penaltyInvoiceType = (int)PenaltyInvoiceType.NestedPenalty,
                recordChannel = (int)PenaltyInvoiceRecordChannel.ParkingAppByUser
            }));

        static Task<HttpResponseObj> UpdatePayment(int invoiceId) =>
            TTHttp.Instance.POST(Path(TTHttpURL.urlUpdatePenaltyPayment, invoiceId), true, "");

        static async Task<List<PenaltyUnpaidObj>> UnpaidPenalties()
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlUnpaidPenalty);
            // A non-zero code returns an empty list instead of throwing.
            return response.Code == 0 ? JsonConvert.DeserializeObject<List<PenaltyUnpaidObj>>(response.JsonData.ToString()) : new List<PenaltyUnpaidObj>();
        }

        /// <summary>
        /// Replaces the {penaltyInvoiceId} placeholder, so with id 1001 ".../{penaltyInvoiceId}"
        /// becomes ".../1001".
        /// </summary>
        static string Path(string template, int invoiceId) => template.Replace("{penaltyInvoiceId}", invoiceId.ToString());
    }
}
