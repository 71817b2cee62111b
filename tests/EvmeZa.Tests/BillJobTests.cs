/*
 * Runs the bill screens end to end through a PhoneSession, as the seeded user who logs in with
 * contact 123456789 and password Parking123. Every test first calls OpenBills, which logs in and
 * opens More → Bills on the paid tab. DoUntil covers screens that wait on a download by repeating
 * wait 1, and Day builds the yyyy-MM-dd dates the filter picker takes. Some tests also read or
 * change the server's state under its Gate lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EvmeZa.Tests
{
    // The bill jobs (More → Bills) as the seeded user 1 does them on the phone, from the app's start.
    public class BillJobTests
    {
        /// <summary>Logs in and opens More → Bills; returns the screen, which opens on the paid tab.</summary>
        static string OpenBills(PhoneSession phone)
        {
            phone.Do("tap Log In");
            phone.Do("type Contact=123456789");
            phone.Do("type Password=Parking123");
            phone.Do("tap Log In");
            phone.Do("tap More");
            return phone.Do("tap Bills");
        }

        /// <summary>Does the command, then lets time pass until the phone shows the text (a download may take a moment).</summary>
        static string DoUntil(PhoneSession phone, string command, string text)
        {
            // The first screen is kept and each waited screen is appended, so the result is all of
            // them joined; a viewer that opens on the third wait returns four screens. After ten
            // waits without the text it returns everything and the caller's assert fails.
            string screen = phone.Do(command);
            for (int i = 0; i < 10 && !screen.Contains(text); i++)
                screen += phone.Do("wait 1");
            return screen;
        }

        /// <summary>
        /// Day(0) is today's UTC date and Day(13) the date thirteen days before it, both as
        /// yyyy-MM-dd.
        /// </summary>
        static string Day(int daysAgo) => DateTime.UtcNow.Date.AddDays(-daysAgo).ToString("yyyy-MM-dd");

        [Fact]
        public async Task The_unpaid_tab_lists_the_users_pass_renewals_and_the_group_bill()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            string unpaid = phone.Do("tap Unpaid");
            Assert.Contains("Season Pass ID: 101", unpaid);
            Assert.Contains("Season Pass ID: 110", unpaid);
            Assert.Contains("Acme Staff Parking | Total passes: 2 | RM 324.00 - Group Pass Renewal", unpaid);
            Assert.Contains("[Renew]", unpaid);
        }

        [Fact]
        public async Task The_paid_tab_filters_by_payment_dates()
        {
            await using var phone = await PhoneSession.StartAsync();
            string paid = OpenBills(phone);
            Assert.Contains("Riverside Mall Car Park | RM 8.00 - Parking Fee", paid);
            Assert.Contains("[Export]", paid);

            Assert.Contains("BillFilterPopup", phone.Do("tap RightHeaderIcon"));
            // The range runs from thirteen to three days before today (UTC); exactly two Received
            // lines must remain, and the two named bills must be among them.
            phone.Do($"pick Start Date={Day(13)}");
            phone.Do($"pick End Date={Day(3)}");
            string filtered = phone.Do("tap Submit");
            Assert.Contains("Riverside Mall Car Park | RM 8.00 - Parking Fee", filtered);
            Assert.Contains("Central Tower Car Park | RM 162.00 - Season Pass Renewal", filtered);
            Assert.Equal(2, filtered.Split('\n').Count(l => l.Contains("Received")));
        }

        [Fact]
        public async Task A_bills_detail_shows_its_fees_and_a_parking_fees_drive_in_and_out()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            string paid = phone.Do("tap Riverside Mall Car Park");
            Assert.Contains("== ParkingBillDetail ==", paid);
            Assert.Contains("RM 8.00", paid);
            Assert.DoesNotContain("Contract Fee", paid);
            Assert.DoesNotContain("Miscellaneous Fee", paid);
            string info = phone.Do("tap icn_info.png");
            Assert.Contains("NsParkingInfoPopup", info);
            Assert.Contains("Drive Out", info);
            Assert.Contains("Bypass Duration\n  01:35", info);     // 95 minutes in
            Assert.Contains("Bypass Duration\n  01:00", info);

            phone.Do("tap outside");
            phone.Do("back");
            phone.Do("tap Unpaid");
            string unpaid = phone.Do("tap Season Pass ID: 101");
            Assert.Contains("Season Pass Renewal", unpaid);
            Assert.Contains("RM 150.00 + RM 12.00", unpaid);
            Assert.Contains("[Pay Now]", unpaid);
        }

        [Fact]
        public async Task A_group_bill_shows_its_rates_and_a_rate_its_passes()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            phone.Do("tap Unpaid");
            string group = phone.Do("tap Acme Staff Parking");
            Assert.Contains("== ParkingBillGroupDetailPage ==", group);
            // The group page lists one line per rate: pass count, rate name, contract cycle and
            // amount; tapping the rate name opens the passes billed under it.
            Assert.Contains("2 | Monthly Reserved | Contract Cycle: Monthly | RM 324.00", group);
            string rate = phone.Do("tap Monthly Reserved");
            Assert.Contains("== ParkingBillGroupPassDetailPage ==", rate);
            Assert.Contains("Season Pass ID: 201", rate);
            Assert.Contains("Season Pass ID: 202", rate);
        }

        [Fact]
        public async Task Two_bills_renewed_with_an_offline_proof_leave_the_unpaid_list_once_verified_and_online_ends_unpaid()
        {
            await using var phone = await PhoneSession.StartAsync();
            // The proof is a small text file given a .pdf name in its own temp folder; its content
            // matters only because the stored proof is later compared to it byte for byte.
            string proof = Path.Combine(Directory.CreateTempSubdirectory("evmeza-proof-").FullName, "transfer-slip.pdf");
            File.WriteAllText(proof, "%PDF-1.4 bank transfer slip");
            OpenBills(phone);
            phone.Do("tap Unpaid");
            // Renew lets bills be picked; each pass tap selects one, and the header icon opens the
            // payment popup for the selection.
            phone.Do("tap Renew");
            phone.Do("tap Season Pass ID: 101");
            phone.Do("tap Season Pass ID: 102");
            Assert.Contains("RenewalInvoiceOrPaymentPopup", phone.Do("tap RightHeaderIcon"));
            Assert.Contains("Offline Payment", phone.Do("tap Pay"));

            // Online first: the gateway answers unpaid, and the bills stay to pay.
            string gateway = phone.Do("tap Online Payment");
            Assert.Contains("The payment was not completed.", gateway);
            Assert.Contains("Payment failed.", phone.Do("tap Return to the app"));
            phone.Do("tap OK");

            // Bills 101 and 102 are selected again from the list before taking the offline route.
            phone.Do("tap Renew");
            phone.Do("tap Season Pass ID: 101");
            phone.Do("tap Season Pass ID: 102");
            phone.Do("tap RightHeaderIcon");
            phone.Do("tap Pay");
            phone.Do("tap Offline Payment");
            phone.Do("tap Select File");
            Assert.Contains("transfer-slip.pdf", phone.Do($"file {proof}"));
            string sent = phone.Do("tap Confirm");
            Assert.Contains("Your payment receipt has been attached.", sent);
            // Both bills must show as pending, one line each.
            Assert.Equal(2, sent.Split('\n').Count(l => l.Contains("Pending Payment Verification")));
            lock (phone.State.Gate)
            {
                var invoice = phone.State.BillInvoices.Last();
                Assert.Equal(new[] { 101, 102 }, invoice.BillIds);
                Assert.Equal(File.ReadAllBytes(proof), invoice.Proof);
                Assert.Null(invoice.PaidUtc);
            }

            // Waiting for the office, they can't be chosen to renew again.
            phone.Do("tap OK");
            phone.Do("tap Renew");
            // A pending bill stays listed but its box stays empty after the tap, so it cannot be
            // chosen again.
            Assert.Contains("[ ]  | Central Tower Car Park | Season Pass ID: 101", phone.Do("tap Season Pass ID: 101"));
            phone.Do("tap LeftHeaderIcon");

            // Once the parking office has verified the proof, they leave the unpaid list for the paid one.
            lock (phone.State.Gate)
                phone.State.PayBillInvoice(phone.State.BillInvoices.Last().Id, DateTime.UtcNow);
            string paid = phone.Do("tap Paid");
            Assert.Equal(5, paid.Split('\n').Count(l => l.Contains("Received")));
            string unpaid = phone.Do("tap Unpaid");
            // Bill 110 was not on the invoice, so it must still be unpaid while 101 and 102 are
            // gone.
            Assert.DoesNotContain("Season Pass ID: 101", unpaid);
            Assert.DoesNotContain("Season Pass ID: 102", unpaid);
            Assert.Contains("Season Pass ID: 110", unpaid);
        }

        [Fact]
        public async Task The_proforma_invoice_of_an_unpaid_bill_opens()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            phone.Do("tap Unpaid");
            phone.Do("tap Season Pass ID: 110");
            // The invoice is fetched before the viewer opens, so DoUntil waits for (pdf viewer);
            // the viewer line gives the file name, page count and each page's title.
            string opened = DoUntil(phone, "tap Invoice", "(pdf viewer)");
            Assert.Contains("FENLALOR_ProformaInvoice_110.pdf, 1 page(s) | page 1: PROFORMA INVOICE", opened);
            Assert.Contains("Bill no.: 110", opened);
        }

        [Fact]
        public async Task Two_paid_bills_export_as_one_merged_pdf_that_the_phone_shows()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            phone.Do("tap Export");
            // After Export, a bill is tapped and then a second one by its received time, 33 days
            // back at 10:05 AM in dd/MM/yyyy, and both rows must be ticked.
            phone.Do("tap Riverside Mall Car Park");
            string selected = phone.Do($"tap Received {DateTime.UtcNow.Date.AddDays(-33):dd/MM/yyyy} 10:05 AM");
            Assert.Equal(2, selected.Split('\n').Count(l => l.Contains("- [x]")));
            Assert.Contains("InvoiceReceiptPopup", phone.Do("tap RightHeaderIcon"));
            string opened = DoUntil(phone, "tap Invoice", "(pdf viewer)");
            // The two bills come back as one two-page PDF: page 1 is the tax invoice of bill 104
            // and page 2 the receipt of bill 105.
            Assert.Contains("2 page(s) | page 1: TAX INVOICE", opened);
            Assert.Contains("Bill no.: 104 | page 2: RECEIPT", opened);
            Assert.Contains("Bill no.: 105", opened);
        }

        [Fact]
        public async Task A_validated_e_invoice_opens_and_a_requestable_one_asks_consent_before_the_form()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            // The download icon opens a validated e-invoice in the viewer, again after waiting for
            // the download.
            Assert.Contains("page 1: E-INVOICE, Document: EINV7Q2K9X104", DoUntil(phone, "tap fenlalor_icn_downloadinv.png", "(pdf viewer)"));

            // The request icon asks for consent first; Agree opens the detail form and records a
            // consent date for user 1 in the server state.
            Assert.Contains("E-Invoice Consent", phone.Do("tap fenlalor_icn_requestinv.png"));
            Assert.Contains("== EInvoiceInfoPage ==", phone.Do("tap Agree"));
            lock (phone.State.Gate)
                Assert.True(phone.State.EInvoiceConsentDates.ContainsKey(1));
        }

        [Fact]
        public async Task The_e_invoice_legend_lists_each_status()
        {
            await using var phone = await PhoneSession.StartAsync();
            OpenBills(phone);
            string legend = phone.Do("tap RightHeaderIcon1");
            Assert.Contains("CustomViewPopup", legend);
            // Each status must stand on its own line, indented two spaces, checked after carriage
            // returns are removed.
            foreach (string status in new[] { "Request", "Requested", "Validated", "Invalid", "Cancelled" })
                Assert.Contains("\n  " + status + "\n", legend.Replace("\r", ""));
        }
    }
}
