/*
 * Drives the penalty page through PhoneSession and checks the penalty invoices of the in-process
 * server. OnPenaltyPage signs in and opens the page through the driver, and LastInvoice reads the
 * newest invoice under the Gate lock. Penalties are picked on screen by their amount labels.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The penalty jobs on the phone. No menu of this version reaches the penalty page, so the
    // phone's test-driver entry opens it as the app's own page. Seeded penalties of user 1: 50.00
    // and 30.00 at Central Tower, 20.00 at Riverside Mall, 40.00 locked, 100.00 with no building,
    // 25.00 paid by invoice 1001.
    public class PenaltyJobTests
    {
        static async Task<PhoneSession> OnPenaltyPage()
        {
            var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap More");
            phone.Do("page PenaltyPage");
            return phone;
        }

        static ParkingServer.PenaltyInvoice LastInvoice(PhoneSession phone)
        {
            // Last() throws if no invoice exists, so callers use it only after an invoice has been
            // created.
            lock (phone.State.Gate)
                return phone.State.PenaltyInvoices.Last();
        }

        [Fact]
        public async Task Penalties_of_two_buildings_are_refused_and_two_of_one_go_to_the_gateway_which_leaves_them_unpaid()
        {
            await using var phone = await OnPenaltyPage();
            phone.Do("tap Pay Now");
            phone.Do("tap MYR 30.00");
            // 30.00 and 50.00 are both at Central Tower, while 20.00 is at Riverside Mall, so
            // tapping it leaves its box empty.
            Assert.Contains("Penalty: MYR 20.00 | [ ]", phone.Do("tap MYR 20.00"));
            phone.Do("tap MYR 50.00");
            Assert.Contains("The payment was not completed.", phone.Do("tap RightHeaderIcon"));
            var invoice = LastInvoice(phone);
            // Ids 1 and 2 are the two Central Tower penalties, listed in ascending order even
            // though 30.00 was tapped first.
            Assert.Equal(new[] { 1, 2 }, invoice.PenaltyIds);
            Assert.Equal("pending", invoice.Status);

            Assert.Contains("Payment failed. Please try again.", phone.Do("tap Return to the app"));
            // The same invoice object is read again after the return to the app, and its Status
            // has moved from pending to cancelled.
            Assert.Equal("cancelled", invoice.Status);
            lock (phone.State.Gate)
                Assert.All(phone.State.Penalties.Where(p => p.Id <= 2), p => Assert.False(p.IsPaid || p.IsLocked));
        }

        [Fact]
        public async Task One_penalty_is_paid_from_its_detail_page()
        {
            await using var phone = await OnPenaltyPage();
            // Tapping an amount opens that penalty's detail, and its Pay Now bills only that
            // penalty.
            Assert.Contains("== UnpaidPenaltyDetailPage ==", phone.Do("tap MYR 50.00"));
            Assert.Contains("(popup) PaymentWebView", phone.Do("tap Pay Now"));
            Assert.Equal(new[] { 1 }, LastInvoice(phone).PenaltyIds);
        }

        [Fact]
        public async Task A_paid_penaltys_receipt_is_exported_and_opened()
        {
            await using var phone = await OnPenaltyPage();
            // The Paid tab lists the 25.00 penalty. Export writes a receipt named after invoice
            // 1001 and opens it as a PDF whose first page reads "Penalty receipt".
            Assert.Contains("Received", phone.Do("tap Paid"));
            Assert.Contains("Parked in a reserved lot", phone.Do("tap MYR 25.00"));
            string export = phone.Do("tap Export");
            Assert.Contains("(opened) android.intent.action.VIEW application/pdf", export);
            Assert.Contains("PenaltyReceipt_1001.pdf", export);
            Assert.Contains("page 1: Penalty receipt", export);
        }
    }
}
