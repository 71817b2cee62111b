/*
 * Drives the phone app through a scripted session signed in as seeded user 1, covering the
 * receipts tab, e-invoice search and request, and parking history. Each test sends text commands
 * (tap, type, pick, back, wait) and checks the printed screen text. Some also check the server
 * state behind the session, under its Gate lock. The helpers pick out what the tests check: the
 * file behind an opened link, output that comes late, and the rows of the last history screen.
 * Files that the app makes and opens are read back with iTextSharp to check their pages and
 * content.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using iTextSharp.text.pdf;
using Xunit;

namespace EvmeZa.Tests
{
    // The receipt, e-invoice and parking-history jobs as the seeded user 1 does them on the phone.
    public class ReceiptJobTests
    {
        /// <summary>The file behind the content link the app opened, by a part of its name.</summary>
        static string OpenedFile(string screen, string name) =>
            Regex.Match(screen, @"fileprovider(/\S*" + Regex.Escape(name) + @"\S*)").Groups[1].Value;

        /// <summary>A command whose screen may come late (a file made and opened): its output and a moment after.</summary>
        static string Slow(PhoneSession phone, string command) => phone.Do(command) + phone.Do("wait 1");

        /// <summary>The rows of the last history screen printed.</summary>
        static int Rows(string screens) =>
            screens.Substring(screens.LastIndexOf("== ParkingHistoryPage ==")).Split('\n').Count(l => l.StartsWith("    - ") && l.Contains("Car Park |"));

        /// <summary>
        /// Opens the e-invoice tab, starts a search and accepts the consent prompt, which leaves
        /// the phone on the search method choice. The car-plate test types straight into the search
        /// field from there.
        /// </summary>
        static void SearchAfterConsent(PhoneSession phone)
        {
            phone.Do("tap E-Invoice");
            phone.Do("tap Search");
            phone.Do("tap Agree");
        }

        [Fact]
        public async Task The_receipts_tab_lists_the_paid_parkings_and_explains_the_e_invoice_icons()
        {
            // Each test signs in its own session, and the session is disposed at the end.
            await using var phone = await PhoneSession.SignedInAsync();
            string receipts = phone.Do("tap E-Invoice");
            Assert.Contains("Central Tower Car Park | Casual Parking - RM 9.00", receipts);
            Assert.Contains("Riverside Mall Car Park | Casual Parking - RM 6.00", receipts);
            // The RM 4.00 parking is not listed here. The car-plate search below finds it, as
            // record 505.
            Assert.DoesNotContain("RM 4.00", receipts);

            // On the receipts tab the header icon opens the legend of the e-invoice icons.
            string legend = phone.Do("tap RightHeaderIcon");
            Assert.Contains("Requested", legend);
            Assert.Contains("Validated", legend);
        }

        [Fact]
        public async Task A_search_waits_for_consent_and_takes_a_card_of_10_or_16_digits_or_a_receipt_number()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap E-Invoice");
            phone.Do("tap Search");
            // Declining consent returns to the receipts page without a search.
            Assert.Contains("== TransactionReceiptPage ==", phone.Do("tap Disagree"));
            phone.Do("tap Search");
            Assert.Contains("Choose a search method", phone.Do("tap Agree"));
            // Agreeing records a consent date for user 1 on the server. The check is made under
            // the Gate lock.
            lock (phone.State.Gate)
                Assert.True(phone.State.EInvoiceConsentDates.ContainsKey(1));

            phone.Do("tap Payment Card Number");
            // 15 digits is neither 10 nor 16, so the page rejects it before searching. The OK tap
            // dismisses the message.
            phone.Do("type EntSearchText=411122223333444");
            Assert.Contains("Invalid card number.", phone.Do("tap SearchBtn"));
            phone.Do("tap OK");
            phone.Do("type EntSearchText=4111222233334444");
            Assert.Contains("Central Tower Car Park | Casual Parking - RM 9.00", phone.Do("tap SearchBtn"));
            // Going back returns to the method choice, so the next method can be picked.
            phone.Do("back");

            phone.Do("tap Parking Receipt Number");
            phone.Do("type EntSearchText=R260000502");
            Assert.Contains("Riverside Mall Car Park | Casual Parking - RM 6.00", phone.Do("tap SearchBtn"));
        }

        [Fact]
        public async Task A_transaction_found_by_car_plate_gets_an_e_invoice_for_a_company_with_a_valid_TIN()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            SearchAfterConsent(phone);
            phone.Do("type EntSearchText=VBN5678");
            // The plate search leads to the RM 4.00 transaction. The invoice button opens the
            // e-invoice request form.
            Assert.Contains("Casual Parking - RM 4.00", phone.Do("tap SearchBtn"));
            Assert.Contains("E-Invoice Request Details", phone.Do("tap InvoiceButton"));

            phone.Do("type Company Name=Acme Sdn Bhd");
            phone.Do("type Business Registration No.=202301012345");
            phone.Do("type TIN=IG12345678901");
            phone.Do("type Email=accounts@acme.example");
            phone.Do("type Contact No.=0312345678");
            phone.Do("type Address=1 Jalan Acme");
            phone.Do("type Postcode=50450");
            phone.Do("type City=Kuala Lumpur");
            phone.Do("pick State=Selangor");
            // An IG-prefixed TIN with a registration number fails the TIN check, so the form stays
            // open with the error. Slow waits for the reply.
            Assert.Contains("Invalid tax identification number (TIN).", Slow(phone, "tap Submit"));

            phone.Do("type TIN=C12345678901");
            // With a C-prefixed TIN the request goes through, shows Success and returns to the
            // receipts page.
            string done = Slow(phone, "tap Submit");
            Assert.Contains("Success", done);
            Assert.Contains("== TransactionReceiptPage ==", done);
            lock (phone.State.Gate)
            {
                var record = phone.State.HistoryRecords.Single(r => r.Id == 505);
                // The request is stored on record 505 with status 2 and the company name as typed.
                Assert.Equal(2, record.EInvoiceStatus);
                Assert.Equal("Acme Sdn Bhd", (string)record.EInvoice["name"]);
                // The picked state is stored as the string "10", not as the name shown in the
                // picker.
                Assert.Equal("10", (string)record.EInvoice["state"]);
            }
        }

        [Fact]
        public async Task A_validated_e_invoice_opens_as_a_PDF_on_the_phone()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap E-Invoice");
            // Tapping the download icon makes a file and opens it, so Slow gives the later output
            // time to print.
            string opened = Slow(phone, "tap fenlalor_icn_downloadinv.png");
            Assert.Contains("(opened) android.intent.action.VIEW application/pdf", opened);
            // The PDF is read from the file path taken from the fileprovider link the app opened.
            var reader = new PdfReader(OpenedFile(opened, "FENLALOR_eInvoice_EINV3M8P1Z502.pdf"));
            // Latin1 maps each byte to one character, so the raw page content can be searched for
            // the invoice number as text.
            Assert.Contains("EINV3M8P1Z502", Encoding.Latin1.GetString(reader.GetPageContent(1)));
            reader.Close();
        }

        [Fact]
        public async Task The_history_lists_the_records_and_the_filter_narrows_them_by_period_location_and_type()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            string all = phone.Do("tap History");
            // User 1 has 4 seeded history records.
            Assert.Equal(4, Rows(all));

            phone.Do("tap RightHeaderIcon");
            // The two pickers set the start and end dates of the period, 7 and 2 days before
            // today, taken from UtcNow.
            phone.Do("pick datePicker=" + DateTime.UtcNow.Date.AddDays(-7).ToString("yyyy-MM-dd"));
            phone.Do("pick datePicker #2=" + DateTime.UtcNow.Date.AddDays(-2).ToString("yyyy-MM-dd"));
            string period = phone.Do("tap Submit");
            Assert.Equal(2, Rows(period));      // the days 6 and 2 before; the day before is after the end date
            Assert.Contains("8:05 AM", period);
            Assert.Contains("7:10 PM", period);

            phone.Do("tap RightHeaderIcon");
            // The filter screen opens again from the header icon. A location pick narrows the list
            // to that car park.
            phone.Do("pick Location=Riverside Mall Car Park");
            string riverside = phone.Do("tap Submit");
            Assert.DoesNotContain("Central Tower Car Park |", riverside);
            Assert.Contains("Riverside Mall Car Park | ", riverside);

            phone.Do("tap RightHeaderIcon");
            // Location goes back to All so that only the type narrows the list.
            phone.Do("pick Location=All");
            phone.Do("pick Type=Public Parking");
            string casual = phone.Do("tap Submit");
            Assert.Contains("8:05 AM", casual);
            Assert.Contains("7:10 PM", casual);
            // The 8:00 AM record is not public parking, so the type filter drops it.
            Assert.DoesNotContain("8:00 AM", casual);
        }

        [Fact]
        public async Task The_history_loads_its_next_page_when_its_last_row_shows()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            lock (phone.State.Gate)
            {
                // 110 extra records from 30 to 139 days back are all older than the seeded ones,
                // so they come after them in the list.
                for (int i = 0; i < 110; i++)
                {
                    string timeIn = DateTime.UtcNow.Date.AddDays(-30 - i).AddHours(9).ToString("yyyy-MM-ddTHH:mm:ss");
                    phone.State.HistoryRecords.Add(new ParkingServer.HistoryRecord
                    {
                        Id = 1000 + i, UserId = 1, BuildingId = 2, BuildingName = "Riverside Mall Car Park", ParkingLotId = 21,
                        TimeIn = timeIn, TimeOut = timeIn, ParkingRateType = 2
                    });
                }
            }
            phone.Do("tap History");
            // The wait lets the page fetch more as its last row shows, until the list runs out.
            phone.Do("wait 2");
            // 4 seeded plus 110 added make 114 rows. That is more than two pages of 50, so the
            // page has to load again at least twice.
            Assert.Equal(114, Rows(phone.Do("screen")));
        }

        [Fact]
        public async Task A_history_record_opens_its_detail()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap History");
            // Tapping the row by its time opens that record's detail page.
            string detail = phone.Do("tap 8:05 AM");
            Assert.Contains("== ParkingHistoryDetail ==", detail);
            Assert.Contains("Level B1", detail);
            Assert.Contains("03:30", detail);
            Assert.Contains("RM9.00", detail);
            Assert.Contains("E-Wallet", detail);
        }

        [Fact]
        public async Task Two_public_records_export_as_one_PDF_opened_on_the_phone()
        {
            await using var phone = await PhoneSession.SignedInAsync();
            phone.Do("tap History");
            // Export turns the list into a selection list with a Select All box.
            Assert.Contains("Select All", phone.Do("tap Export"));
            phone.Do("tap 8:05 AM");
            // Selecting both public records checks the Select All box.
            Assert.Contains("[x] cbSelectAll", phone.Do("tap 7:10 PM"));
            // The header icon now exports the selection. One PDF opens, with a page for each
            // record.
            string opened = Slow(phone, "tap RightHeaderIcon");
            Assert.Contains("(opened) android.intent.action.VIEW application/pdf", opened);
            var reader = new PdfReader(OpenedFile(opened, "FENLALOR_Record_"));
            Assert.Equal(2, reader.NumberOfPages);
            reader.Close();
        }
    }
}
