/*
 * Checks the receipt search, the TIN check, the parking record detail and the history paging
 * through the app's own models and HTTP client. Each test starts its own server and signs in as
 * user 1. The history test adds records to the server state under its Gate lock before paging. The
 * rows of the search theory give the input and the one record ID expected, or 0 for no match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// The rules the receipt search, the e-invoice request and the parking history rest on, through
    /// the app's own models and requests against the server stand-in, as the seeded user 1.
    /// </summary>
    public class ReceiptTests
    {
        /// <summary>
        /// 4111222233334444 finds record 501 and a card ending 5555 finds nothing. Receipt numbers
        /// match without dashes and regardless of case, so "r26-0000505" finds 505.
        /// </summary>
        [Theory]
        [InlineData(null, "4111222233334444", null, 501)]
        [InlineData(null, "4111222233335555", null, 0)]
        [InlineData(null, null, "R260000502", 502)]
        [InlineData(null, null, "r26-0000505", 505)]
        public async Task A_search_finds_a_16_digit_card_by_the_masked_form_the_page_sends_and_a_receipt_number_without_its_dashes(
            string vehicleNo, string card, string invoiceNo, int expected)
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var model = new TransactionReceiptModel();
            var request = new ReceiptSearchRequestModel
            {
                vehicleNo = vehicleNo,
                cardNumber = card == null || card.Length == 10 ? card : PaymentCard.MaskDigits(card),
                invoiceNo = invoiceNo
            };

            // GetSearchResult answers whether anything was found and leaves the matches in
            // pReceiptSearchResult.
            bool found = await model.GetSearchResult(JsonConvert.SerializeObject(request));
            Assert.Equal(expected != 0, found);
            // With expected 0 the result must be empty. Otherwise it must hold exactly that one
            // ID.
            Assert.Equal(expected == 0 ? new int[0] : new[] { expected }, model.pReceiptSearchResult.Select(r => r.id));
        }

        /// <summary>
        /// A C or lower-case c TIN with a registration number is valid. A TIN with IG or X in
        /// front, one with too few digits, or one with no registration number is not.
        /// </summary>
        [Theory]
        [InlineData("C12345678901", "202301012345", true)]
        [InlineData("c2584563200", "202301012345", true)]
        [InlineData("IG12345678901", "202301012345", false)]
        [InlineData("C1234567", "202301012345", false)]
        [InlineData("X12345678901", "202301012345", false)]
        [InlineData("C12345678901", "", false)]
        public async Task The_TIN_check_takes_a_companys_TIN_with_its_registration_number(string tin, string registration, bool valid)
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var check = new TINValidationRequestModel { tin = tin, idType = 0, idValue = registration };

            var response = await TTHttp.Instance.POST(TTHttpURL.urlValidateTaxpayerTIN, true, JsonConvert.SerializeObject(check));
            // The call itself succeeds with code 0 even for an invalid TIN. The answer is the bool
            // in JsonData.
            Assert.Equal(0, response.Code);
            Assert.Equal(valid, (bool)response.JsonData);
        }

        [Fact]
        public async Task A_record_detail_gives_its_times_as_the_page_reads_them_and_its_duration_in_seconds()
        {
            await using var server = await ProfileTests.StartServerAndLogin();

            var response = await TTHttp.Instance.GET(TTHttpURL.urlGetParkingRecordsDetail.Replace("{id}", "501"), true);
            var detail = JsonConvert.DeserializeObject<ParkingRecordsDetailReturnValue>(response.JsonData.ToString());
            foreach (string time in new[] { detail.timeIn, detail.timeOut, detail.paymentDate })
                DateTime.ParseExact(time, "yyyy'-'MM'-'dd' 'HH':'mm':'ss", CultureInfo.InvariantCulture);
            // The duration comes as a number of seconds, and the app's own formatter turns it into
            // the "03:30" the detail page shows.
            Assert.Equal("03:30", TTDateTime.GetDurationString((int)detail.duration));
            // Only the first and last four digits of the card are shown, with eight stars between
            // them.
            Assert.Equal("4111********4444", detail.cardNumber);

            // Another user's record is not shown.
            var other = await TTHttp.Instance.GET(TTHttpURL.urlGetParkingRecordsDetail.Replace("{id}", "505"), true);
            // Record 505 belongs to another user, so its detail answers NoRecordFound.
            Assert.Equal((int)HttpResultCode.NoRecordFound, other.Code);
        }

        [Fact]
        public async Task The_history_comes_in_pages_of_50_newest_first()
        {
            await using var server = await ProfileTests.StartServerAndLogin();
            var state = server.Services.GetRequiredService<ParkingServer.State>();
            lock (state.Gate)
            {
                // 60 records from 30 to 89 days back are added under the lock, all older than the
                // 4 seeded ones.
                for (int i = 0; i < 60; i++)
                {
                    string timeIn = DateTime.UtcNow.Date.AddDays(-30 - i).AddHours(9).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    state.HistoryRecords.Add(new ParkingServer.HistoryRecord
                    {
                        Id = 1000 + i, UserId = 1, BuildingId = 1, BuildingName = "Central Tower Car Park", ParkingLotId = 11,
                        TimeIn = timeIn, TimeOut = timeIn, ParkingRateType = 2
                    });
                }
            }

            var first = await HistoryPage(0);
            Assert.Equal(50, first.Count);
            // Newest first: seeded record 503 heads the first page.
            Assert.Equal(503, first[0].id);
            var second = await HistoryPage(50);
            // 64 records in all leave 14 for the second page, ending with 1059, the oldest at 89
            // days back.
            Assert.Equal(14, second.Count);
            Assert.Equal(1059, second.Last().id);
            // No record appears on both pages, so offset 50 picks up exactly where the first page
            // stopped.
            Assert.Empty(first.Select(r => r.id).Intersect(second.Select(r => r.id)));
            // An offset past the end answers a non-zero code, which HistoryPage turns into null.
            Assert.Null(await HistoryPage(100));
        }

        static async Task<List<ParkingRecordsReturnValue>> HistoryPage(int offset)
        {
            var response = await TTHttp.Instance.POST(TTHttpURL.urlGetParkingRecordsListing, true, JsonConvert.SerializeObject(new ParseHistoryJSONObject
            {
                startDate = "", endDate = "", viewLimitOffset = offset, listBuildingID = new List<int>(), parkingRateType = ""
            }));
            // A non-zero code gives null rather than an empty list, so callers can tell "no more
            // pages" apart from an empty page.
            return response.Code == 0 ? JsonConvert.DeserializeObject<List<ParkingRecordsReturnValue>>(response.JsonData.ToString()) : null;
        }
    }
}
