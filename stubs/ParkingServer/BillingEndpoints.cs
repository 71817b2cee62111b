// Stand-in for the app's backend: bills and their renewal, receipts, e-invoices, parking history
// and the PDFs made from them. Unpaid bills come as the user's own bills and the company group
// bills the user pays for; a renewal makes an invoice that is paid through the gateway (whose
// stand-in never pays) or offline with a proof. Receipts are the user's paid casual parkings and
// paid parking-fee invoices; a search finds any casual parking by car plate, card number or
// receipt number. PDFs (proforma invoice, invoices and receipts of paid bills, parking receipts,
// e-invoices) are written from the records' data, one page a record.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ParkingServer;

public static class BillingEndpoints
{
    const int PageLength = 50;

    static readonly JsonSerializerOptions Camel = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// A taxpayer identification number: its kind's letters, then 10 or 11 digits. "IG" is an
    /// individual's, so a business registration (idType 0) may not carry one.
    /// </summary>
    static readonly Regex TinFormat = new Regex("^(IG|C|CS|D|E|F|FA|PT|TA|TC|TN|TR|TP|J|LE)[0-9]{10,11}$");

    public static void Map(WebApplication app, State state)
    {
        ResolveSeedTimes(state);

        app.MapGet("/static/states.json", () => StaticList(state, state.StateList));
        app.MapGet("/static/countries.json", () => StaticList(state, state.CountryNameList));

        MapBills(app, state);
        MapRenewals(app, state);
        MapReceipts(app, state);
        MapEInvoices(app, state);
        MapHistory(app, state);
    }

    static void MapBills(WebApplication app, State state)
    {
        app.MapPost("/api/v2/bill/unpaid", (HttpRequest request) => WithUser(request, state, userId =>
        {
            var userBills = state.Bills.Where(b => b.UserId == userId && b.PaymentDate == null)
                .OrderBy(b => b.ExpiryDate).Select(b => BillNode(state, b)).ToList();
            var companyBills = state.GroupBills.Where(g => g.UserId == userId && g.PaidUtc == null)
                .Select(GroupNode).ToList();
            if (userBills.Count == 0 && companyBills.Count == 0)
                return Api.Fail(ResultCode.NoRecordFound, "No unpaid bill");
            return Api.Ok(new { userBills, companyBills });
        }));

        app.MapPost("/api/bill/paid", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var from = ParseTime(fields.Field("startDate"))?.Date;
                var to = ParseTime(fields.Field("endDate"))?.Date;
                int.TryParse(fields.Field("viewLimitOffset"), out int offset);

                var page = PaidBillsInRange(state, userId, from, to).Skip(Math.Max(offset, 0)).Take(PageLength)
                    .Select(b => BillNode(state, b)).ToList();
                return page.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No paid bill") : Api.Ok(page);
            });
        });
    }

    /// <summary>
    /// The user's paid bills, newest payment first, whose payment day lies within the days given.
    /// </summary>
    public static IEnumerable<Bill> PaidBillsInRange(State state, int userId, DateTime? from, DateTime? to)
    {
        return state.Bills
            .Where(b => b.UserId == userId && b.PaymentDate != null)
            .Where(b =>
            {
                var day = ParseTime(b.PaymentDate)?.Date;
                return day != null && (from == null || day >= from) && (to == null || day <= to);
            })
            .OrderByDescending(b => ParseTime(b.PaymentDate));
    }

    static void MapRenewals(WebApplication app, State state)
    {
        app.MapPost("/api/purchase/renew-season-pass", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var ids = ReadList<int>(fields.Field("seasonPassIds"));
                if (ids == null || ids.Count == 0)
                    return Api.Fail(ResultCode.InvalidRequest, "No bill chosen");

                var bills = ids.Distinct().Select(id => state.Bills.FirstOrDefault(b => b.Id == id && b.UserId == userId)).ToList();
                if (bills.Any(b => b == null || b.PaymentDate != null || b.SeasonPassRenew == null))
                    return Api.Fail(ResultCode.NoRecordFound, "Bill not found or not renewable");
                if (bills.Any(b => b.OfflinePaymentStatus == 1))
                    return Api.Fail(ResultCode.InvalidRequest, "Payment awaits verification");
                if (bills.Select(b => (b.CompanyId, b.ParkingRateId)).Distinct().Count() > 1)
                    return Api.Fail(ResultCode.InvalidRequest, "Bills of different rates are paid apart");

                var invoice = NewInvoice(state, userId, bills.Sum(b => b.Total));
                invoice.BillIds.AddRange(bills.Select(b => b.Id));
                return Api.Ok(PaymentData(request, invoice));
            });
        });

        app.MapPost("/api/purchase/renew-season-pass-group", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                int? groupId = null;
                try
                {
                    groupId = (int?)JsonNode.Parse(fields.Field("seasonPassGroup") ?? "null")?["userGroupId"];
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException)
                {
                }

                var group = state.GroupBills.FirstOrDefault(g => g.UserGroupId == groupId && g.UserId == userId && g.PaidUtc == null);
                if (group == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Group bill not found");
                if (group.OfflinePaymentStatus == 1)
                    return Api.Fail(ResultCode.InvalidRequest, "Payment awaits verification");

                var invoice = NewInvoice(state, userId, group.Total);
                invoice.UserGroupId = group.UserGroupId;
                return Api.Ok(PaymentData(request, invoice));
            });
        });

        app.MapPut("/api/purchase/update-purchase-payment-offline", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                int.TryParse(fields.Field("invoiceId"), out int invoiceId);
                var invoice = state.BillInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == userId);
                if (invoice == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Invoice not found");
                if (invoice.PaidUtc != null)
                    return Api.Fail(ResultCode.RecordExist, "Invoice already paid");

                JsonNode attachment = null;
                try
                {
                    attachment = JsonNode.Parse(fields.Field("itemAttachment") ?? "null");
                    if (attachment != null)
                    {
                        invoice.Proof = Convert.FromBase64String((string)attachment["data"] ?? "");
                        invoice.ProofFileName = (string)attachment["fileName"];
                    }
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException)
                {
                    return Api.Fail(ResultCode.InvalidRequest, "Unreadable attachment");
                }

                foreach (var bill in state.Bills.Where(b => invoice.BillIds.Contains(b.Id)))
                {
                    bill.OfflinePaymentStatus = 1;
                    bill.OfflinePaymentRejectReason = null;
                }
                var group = state.GroupBills.FirstOrDefault(g => g.UserGroupId == invoice.UserGroupId && g.PaidUtc == null);
                if (group != null)
                    group.OfflinePaymentStatus = 1;
                return Api.Ok();
            });
        });

        app.MapPost("/api/Receipt/export-proforma-invoice", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var ids = ReadList<int>(fields.Field("seasonPassIds")) ?? new List<int>();
                var bills = state.Bills.Where(b => ids.Contains(b.Id) && b.UserId == userId && b.PaymentDate == null).ToList();
                if (bills.Count == 0)
                    return Results.NotFound();
                return PdfResult(bills.Select(b => BillPage("PROFORMA INVOICE", b, UserName(state, userId))));
            });
        });

        app.MapPost("/api/Receipt/export-proforma-group-invoice", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                int.TryParse(fields.Field("userGroupId"), out int groupId);
                var group = state.GroupBills.FirstOrDefault(g => g.UserGroupId == groupId && g.UserId == userId && g.PaidUtc == null);
                if (group == null)
                    return Results.NotFound();
                return PdfResult(new[] { GroupPage(group) });
            });
        });
    }

    static void MapReceipts(WebApplication app, State state)
    {
        app.MapGet("/api/Receipt", (HttpRequest request) => WithUser(request, state, userId =>
        {
            var receipts = state.HistoryRecords.Where(r => r.UserId == userId && IsReceipted(r)).Select(ReceiptNode)
                .Concat(state.Bills.Where(b => b.UserId == userId && b.PaymentDate != null && b.InvoiceType == null).Select(BillReceiptNode)).ToList();
            return receipts.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No receipt") : Api.Ok(receipts);
        }));

        app.MapPost("/api/Receipt/search", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var found = SearchReceipts(state, fields.Field("vehicleNo"), fields.Field("cardNumber"), fields.Field("invoiceNo"), out string refusal);
                if (found == null)
                    return Api.Fail(ResultCode.InvalidRequest, refusal);
                return found.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No receipt found") : Api.Ok(found.Select(ReceiptNode));
            });
        });

        app.MapPost("/api/Receipt/parking-record", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var ids = ReadList<int>(fields.Field("receiptList")) ?? new List<int>();
                if (fields.Field("receiptType") == "2")
                {
                    var bills = state.Bills.Where(b => ids.Contains(b.Id) && b.UserId == userId && b.PaymentDate != null).ToList();
                    return bills.Count == 0 ? Results.NotFound() : PdfResult(bills.Select(b => BillPage("RECEIPT", b, UserName(state, userId))));
                }

                var records = state.HistoryRecords.Where(r => ids.Contains(r.Id) && r.UserId == userId && IsReceipted(r)).OrderBy(r => r.TimeIn).ToList();
                return records.Count == 0 ? Results.NotFound() : PdfResult(records.Select(RecordPage));
            });
        });

        app.MapPost("/api/Receipt/season-pass", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var ids = ReadList<int>(fields.Field("invoiceList")) ?? new List<int>();
                string title = fields.Field("exportType") == "2" ? "OFFICIAL RECEIPT" : "TAX INVOICE";
                var bills = state.Bills.Where(b => ids.Contains(b.Id) && b.UserId == userId && b.PaymentDate != null).ToList();
                if (bills.Count == 0)
                {
                    // The same export serves the invoices of pass purchases.
                    var invoices = state.PassInvoices.Where(i => ids.Contains(i.Id) && i.UserId == userId).OrderBy(i => i.Id).ToList();
                    return invoices.Count == 0 ? Results.NotFound() : Results.File(SeasonPassManageEndpoints.InvoicePdf(state, invoices), "application/pdf", "invoice.pdf");
                }
                return PdfResult(bills.Select(b => BillPage(title, b, UserName(state, userId))));
            });
        });
    }

    /// <summary>
    /// Casual parkings matching exactly one of the three keys: a car plate (spaces and case
    /// ignored), a payment card number of 10 or 16 digits, or a receipt number (dashes ignored).
    /// Null with the reason when the keys break those rules.
    /// </summary>
    public static List<HistoryRecord> SearchReceipts(State state, string vehicleNo, string cardNumber, string invoiceNo, out string refusal)
    {
        refusal = null;
        int keys = new[] { vehicleNo, cardNumber, invoiceNo }.Count(k => !string.IsNullOrWhiteSpace(k));
        if (keys != 1)
        {
            refusal = "Search by one of car plate, card number or receipt number";
            return null;
        }

        var receipts = state.HistoryRecords.Where(IsReceipted);
        if (!string.IsNullOrWhiteSpace(vehicleNo))
        {
            string plate = Plate(vehicleNo);
            return receipts.Where(r => Plate(r.VehicleNo) == plate).ToList();
        }
        if (!string.IsNullOrWhiteSpace(cardNumber))
        {
            // The app sends a 16-digit card masked as its first 6 and last 4 digits.
            string card = cardNumber.Trim();
            if (!Regex.IsMatch(card, "^([0-9]{10}|[0-9]{16}|[0-9]{6}[*]{6}[0-9]{4})$"))
            {
                refusal = "A card number has 10 or 16 digits";
                return null;
            }
            return receipts.Where(r => r.CardNumber != null && (r.CardNumber == card || SearchMask(r.CardNumber) == card)).ToList();
        }
        // The app's entry takes letters and digits only, so a receipt number's dashes are not typed.
        string number = Plate(invoiceNo).Replace("-", "");
        return receipts.Where(r => Plate(r.InvoiceNo).Replace("-", "") == number).ToList();
    }

    static void MapEInvoices(WebApplication app, State state)
    {
        app.MapGet("/api/e-invoice/get-user-request-setting", (HttpRequest request) => WithUser(request, state, userId =>
            Api.Ok(new { eInvoiceConsentDate = state.EInvoiceConsentDates.GetValueOrDefault(userId) })));

        app.MapPut("/api/e-invoice/update-consent-date", (HttpRequest request) => WithUser(request, state, userId =>
        {
            state.EInvoiceConsentDates[userId] = Api.ServerTime(DateTime.UtcNow);
            return Api.Ok();
        }));

        app.MapPost("/api/myinvois/validate-taxpayer-tin", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId => Api.Ok(IsValidTin(fields.Field("tin"), fields.Field("idType"), fields.Field("idValue"))));
        });

        app.MapGet("/api/e-invoice/season-pass/{invoiceId:int}", (HttpRequest request, int invoiceId) => WithUser(request, state, userId =>
        {
            var bill = state.Bills.FirstOrDefault(b => b.Id == invoiceId && b.UserId == userId);
            return bill?.EInvoice == null ? Api.Fail(ResultCode.NoRecordFound, "No e-invoice requested") : Api.Ok(bill.EInvoice);
        }));

        app.MapPost("/api/e-invoice/season-pass/{invoiceId:int}/request", async (HttpRequest request, int invoiceId) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                var bill = state.Bills.FirstOrDefault(b => b.Id == invoiceId && b.UserId == userId && b.PaymentDate != null);
                if (bill == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Paid bill not found");
                return Request(fields, bill.IsEInvoiceEnable, bill.EInvoiceStatus, bill.PaymentDate, bill.EInvoiceRequestMaxDays, bill.Total,
                    buyer => { bill.EInvoice = buyer; bill.EInvoiceStatus = 2; });
            });
        });

        app.MapPost("/api/e-invoice/parking/request", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                int.TryParse(fields.Field("parkingEntriesId"), out int entryId);
                if (fields.Field("parkingRateType") == "2")
                {
                    var bill = state.Bills.FirstOrDefault(b => b.Id == entryId && b.UserId == userId && b.PaymentDate != null && b.InvoiceType == null);
                    if (bill == null)
                        return Api.Fail(ResultCode.NoRecordFound, "Paid invoice not found");
                    return Request(fields, bill.IsEInvoiceEnable, bill.EInvoiceStatus, bill.PaymentDate, bill.EInvoiceRequestMaxDays, bill.Total,
                        buyer => { bill.EInvoice = buyer; bill.EInvoiceStatus = 2; });
                }
                var record = state.HistoryRecords.FirstOrDefault(r => r.Id == entryId && IsReceipted(r));
                if (record == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Parking receipt not found");
                return Request(fields, record.IsEInvoiceEnable, record.EInvoiceStatus, record.PaymentDate, record.EInvoiceRequestMaxDays, record.Total,
                    buyer => { record.EInvoice = buyer; record.EInvoiceStatus = 2; });
            });
        });

        app.MapPost("/api/e-invoice/{documentId}", (HttpRequest request, string documentId) => WithUser(request, state, userId =>
        {
            var bill = state.Bills.FirstOrDefault(b => b.DocumentId == documentId && b.UserId == userId && b.EInvoiceStatus == 3);
            if (bill != null)
                return PdfResult(new[] { EInvoicePage(documentId, bill.CompanyName, bill.EInvoice, bill.CurrencySymbol, bill.Total, bill.PaymentDate) });

            var record = state.HistoryRecords.FirstOrDefault(r => r.DocumentId == documentId && r.EInvoiceStatus == 3);
            if (record != null)
                return PdfResult(new[] { EInvoicePage(documentId, record.CompanyName, record.EInvoice, record.Currency, record.Total, record.PaymentDate) });
            return Results.NotFound();
        }));
    }

    /// <summary>
    /// A TIN of the right form; for a business registration (idType 0) not an individual's one,
    /// and the registration number itself must be given.
    /// </summary>
    public static bool IsValidTin(string tin, string idType, string idValue)
    {
        tin = tin?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(tin) || !TinFormat.IsMatch(tin))
            return false;
        if (idType == "0")
            return !tin.StartsWith("IG", StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(idValue);
        return true;
    }

    /// <summary>
    /// Takes a buyer's request for the e-invoice of a paid, e-invoicing receipt or bill that has
    /// none yet, until its request period ends; the e-invoice is then submitted (status 2).
    /// </summary>
    static IResult Request(Dictionary<string, string> fields, int isEnable, int? status, string paymentDate, int? maxDays, double total, Action<JsonNode> keep)
    {
        if (isEnable == 0 || total <= 0)
            return Api.Fail(ResultCode.InvalidRequest, "No e-invoice for this payment");
        if (status != 1)
            return Api.Fail(ResultCode.RecordExist, "E-invoice already requested");
        if (!IsWithinRequestPeriod(paymentDate, maxDays))
            return Api.Fail(ResultCode.InvalidRequest, "Request period ended");

        string buyerType = fields.Field("buyerType");
        string name = fields.Field("name"), identityId = fields.Field("identityId"), email = fields.Field("email");
        if ((buyerType != "1" && buyerType != "2") || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(identityId)
            || string.IsNullOrEmpty(email) || !email.Contains('@'))
            return Api.Fail(ResultCode.InvalidRequest, "Buyer details incomplete");
        if (buyerType == "2" && !IsValidTin(fields.Field("tinNumber"), "0", identityId))
            return Api.Fail(ResultCode.InvalidRequest, "Invalid TIN");

        var buyer = new JsonObject();
        foreach (string key in new[] { "buyerType", "name", "identityId", "email", "phoneNo", "address1", "address2", "address3", "city", "postalCode", "state", "country", "sstId", "tinNumber" })
        {
            string value = fields.Field(key);
            buyer[key] = key == "buyerType" || key == "postalCode" ? JsonValue.Create(int.TryParse(value, out int n) ? n : 0) : JsonValue.Create(value);
        }
        buyer["eInvoiceRequestDate"] = Api.ServerTime(DateTime.UtcNow);
        keep(buyer);
        return Api.Ok();
    }

    static bool IsWithinRequestPeriod(string paymentDate, int? maxDays)
    {
        var paid = ParseTime(paymentDate);
        return paid != null && DateTime.UtcNow <= paid.Value.AddDays(maxDays ?? 0);
    }

    static void MapHistory(WebApplication app, State state)
    {
        app.MapPost("/api/history/GetParkingRecords", async (HttpRequest request) =>
        {
            var fields = await Api.ReadFields(request);
            return WithUser(request, state, userId =>
            {
                int.TryParse(fields.Field("viewLimitOffset"), out int offset);
                int.TryParse(fields.Field("parkingRateType"), out int rateType);
                var page = FilterHistory(state, userId, ParseTime(fields.Field("startDate"))?.Date, ParseTime(fields.Field("endDate"))?.Date,
                        rateType, ReadList<int>(fields.Field("listBuildingID")))
                    .Skip(Math.Max(offset, 0)).Take(PageLength)
                    .Select(r => new
                    {
                        id = r.Id,
                        timeIn = r.TimeIn,
                        timeOut = r.TimeOut,
                        parkingRateType = r.ParkingRateType,
                        parkingLotId = r.ParkingLotId,
                        buildingId = r.BuildingId,
                        buildingName = r.BuildingName
                    }).ToList();
                return page.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No record") : Api.Ok(page);
            });
        });

        app.MapGet("/api/history/GetParkingRecords/{id:int}", (HttpRequest request, int id) => WithUser(request, state, userId =>
        {
            var r = state.HistoryRecords.FirstOrDefault(x => x.Id == id && x.UserId == userId);
            if (r == null)
                return Api.Fail(ResultCode.NoRecordFound, "Record not found");
            var timeIn = ParseTime(r.TimeIn);
            var timeOut = ParseTime(r.TimeOut);
            return Api.Ok(new
            {
                id = r.Id,
                buildingName = r.BuildingName,
                companyName = r.CompanyName,
                companyAddress = r.CompanyAddress,
                parkingLotId = r.ParkingLotId,
                parkingLotName = r.ParkingLotName,
                entranceDeviceName = r.EntranceDeviceName,
                exitDeviceName = r.ExitDeviceName,
                timeIn = DetailTime(timeIn),
                timeOut = DetailTime(timeOut),
                duration = timeIn != null && timeOut != null ? Math.Round((timeOut.Value - timeIn.Value).TotalSeconds) : 0,
                currency = r.Currency,
                total = r.Total,
                discount = r.Discount,
                taxAmount = r.TaxAmount.ToString("0.00", CultureInfo.InvariantCulture),
                paymentDate = DetailTime(ParseTime(r.PaymentDate)),
                paymentMethod = r.PaymentMethod,
                cardNumber = MaskCard(r.CardNumber),
                parkingRateType = r.ParkingRateType,
                parkingEntryStatus = r.ParkingEntryStatus
            });
        }));

        app.MapGet("/api/history/GetAvailableBuildingList", (HttpRequest request) => WithUser(request, state, userId =>
        {
            var buildings = state.HistoryRecords.Where(r => r.UserId == userId)
                .GroupBy(r => r.BuildingId).OrderBy(g => g.Key)
                .Select(g => new { buildingId = g.Key, buildingName = g.First().BuildingName }).ToList();
            return buildings.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No record") : Api.Ok(buildings);
        }));
    }

    /// <summary>
    /// The user's parking records, newest first: entered within the days given (either end may be
    /// open), of one rate type (0 = any) and at one of the buildings (none = any).
    /// </summary>
    public static IEnumerable<HistoryRecord> FilterHistory(State state, int userId, DateTime? from, DateTime? to, int rateType, List<int> buildingIds)
    {
        return state.HistoryRecords
            .Where(r => r.UserId == userId)
            .Where(r => rateType == 0 || r.ParkingRateType == rateType)
            .Where(r => buildingIds == null || buildingIds.Count == 0 || buildingIds.Contains(r.BuildingId))
            .Where(r =>
            {
                var day = ParseTime(r.TimeIn)?.Date;
                return day != null && (from == null || day >= from) && (to == null || day <= to);
            })
            .OrderByDescending(r => ParseTime(r.TimeIn));
    }

    static IResult WithUser(HttpRequest request, State state, Func<int, IResult> handle)
    {
        lock (state.Gate)
        {
            var session = Api.Authorize(request, state, out var refusal);
            return session == null ? refusal : handle(session.UserId);
        }
    }

    static IResult StaticList(State state, JsonNode list)
    {
        lock (state.Gate)
            return list == null ? Results.NotFound() : Results.Text(list.ToJsonString(Api.Json), "application/json");
    }

    // The season-pass payment endpoints (payment status, payment update, e-invoice setting) take any
    // invoice id the app holds; these answer them for a bill renewal's invoice.

    /// <summary>Whether the user's renewal invoice is paid; null when the user has no such invoice.</summary>
    public static bool? RenewalPaid(State state, int userId, int invoiceId) =>
        state.BillInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == userId) is BillInvoice invoice ? invoice.PaidUtc != null : null;

    /// <summary>
    /// The e-invoice setting of the user's renewal invoice: the operators of its bills (or its
    /// group's), with the user's consent date; null when the user has no such invoice.
    /// </summary>
    public static object RenewalEInvoiceSetting(State state, int userId, int invoiceId)
    {
        var invoice = state.BillInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == userId);
        if (invoice == null)
            return null;
        var operators = state.Bills.Where(b => invoice.BillIds.Contains(b.Id)).Select(b => b.CompanyName)
            .Concat(state.GroupBills.Where(g => g.UserGroupId == invoice.UserGroupId).Select(g => (string)g.ParkingOperatorCompany?["name"]))
            .Where(n => n != null).Distinct().ToList();
        return new
        {
            isEInvoiceEnable = 1,
            module = 1,
            eInvoiceConsentDate = state.EInvoiceConsentDates.GetValueOrDefault(userId),
            operatorListing = operators
        };
    }

    static BillInvoice NewInvoice(State state, int userId, double total)
    {
        var invoice = new BillInvoice
        {
            // Apart from the pass purchases' invoice numbers, which the same endpoints look up first.
            Id = Math.Max(9000, state.BillInvoices.Select(i => i.Id).Concat(state.PassInvoices.Select(i => i.Id)).DefaultIfEmpty().Max()) + 1,
            UserId = userId,
            Total = Math.Round(total, 2),
            CreatedUtc = DateTime.UtcNow
        };
        state.BillInvoices.Add(invoice);
        return invoice;
    }

    static object PaymentData(HttpRequest request, BillInvoice invoice)
    {
        string reference = "INV" + invoice.Id;
        string content = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { reference, amount = invoice.Total })));
        return new { url = $"{request.Scheme}://{request.Host}/gateway/pay?ref={reference}", content, invoiceId = invoice.Id };
    }

    static JsonNode BillNode(State state, Bill bill)
    {
        var node = JsonSerializer.SerializeToNode(bill, Camel).AsObject();
        foreach (string inner in new[] { "userId", "buildingId", "eInvoice", "eInvoiceStatus", "documentId", "isEInvoiceEnable", "eInvoiceRequestMaxDays" })
            node.Remove(inner);

        var paid = ParseTime(bill.PaymentDate);
        node["eInvoiceSetting"] = new JsonObject
        {
            ["eInvoiceStatus"] = bill.EInvoiceStatus,
            ["documentId"] = bill.DocumentId,
            ["isEInvoiceEnable"] = bill.IsEInvoiceEnable,
            ["eInvoiceRequestDueDate"] = paid == null ? null : Api.ServerTime(paid.Value.AddDays(bill.EInvoiceRequestMaxDays ?? 0)),
            ["eInvoiceRequestMaxDays"] = bill.EInvoiceRequestMaxDays,
            ["eInvoiceConsentDate"] = state.EInvoiceConsentDates.GetValueOrDefault(bill.UserId)
        };
        return node;
    }

    static JsonNode GroupNode(GroupBill group)
    {
        var node = JsonSerializer.SerializeToNode(group, Camel).AsObject();
        node.Remove("userId");
        node.Remove("paidUtc");
        node["timeNow"] = Api.ServerTime(DateTime.UtcNow);
        return node;
    }

    static bool IsReceipted(HistoryRecord record) =>
        record.ParkingRateType == 1 && record.PaymentDate != null;

    static object ReceiptNode(HistoryRecord r) => new
    {
        id = r.Id,
        receiptType = 1,
        timeZone = "Asia/Kuala_Lumpur",
        invoiceNo = r.InvoiceNo,
        documentId = r.DocumentId,
        eInvoiceStatus = r.EInvoiceStatus,
        isEInvoiceEnable = r.IsEInvoiceEnable,
        eInvoiceRequestMaxDays = r.EInvoiceRequestMaxDays,
        currencySymbol = r.Currency,
        companyName = r.CompanyName,
        paymentDate = r.PaymentDate,
        timeIn = r.TimeIn,
        timeOut = r.TimeOut,
        total = r.Total,
        status = r.ParkingEntryStatus,
        buildingName = r.BuildingName,
        isAllowRequestEInvoice = r.IsEInvoiceEnable != 0 && r.EInvoiceStatus == 1 && r.Total > 0 && IsWithinRequestPeriod(r.PaymentDate, r.EInvoiceRequestMaxDays),
        isAllowDownloadReceipt = true
    };

    /// <summary>
    /// A paid parking-fee invoice as a receipt (type 2), timed by its first entry and last exit.
    /// </summary>
    static object BillReceiptNode(Bill b) => new
    {
        id = b.Id,
        receiptType = 2,
        timeZone = b.PaymentTimezone,
        invoiceNo = "INV-" + b.Id,
        documentId = b.DocumentId,
        eInvoiceStatus = b.EInvoiceStatus,
        isEInvoiceEnable = b.IsEInvoiceEnable,
        eInvoiceRequestMaxDays = b.EInvoiceRequestMaxDays,
        currencySymbol = b.CurrencySymbol,
        companyName = b.CompanyName,
        paymentDate = b.PaymentDate,
        timeIn = (string)b.NestedParking?["driveIn"]?["driveIn_EntryTime"],
        timeOut = (string)b.NestedParking?["driveOut"]?["driveOut_ExitTime"],
        total = b.Total,
        status = 3,
        buildingName = b.BuildingName,
        isAllowRequestEInvoice = b.IsEInvoiceEnable != 0 && b.EInvoiceStatus == 1 && b.Total > 0 && IsWithinRequestPeriod(b.PaymentDate, b.EInvoiceRequestMaxDays),
        isAllowDownloadReceipt = true
    };

    static string UserName(State state, int userId) => state.Users.FirstOrDefault(u => u.Id == userId)?.FullName;

    static string SearchMask(string card) =>
        card.Length == 16 ? card.Substring(0, 6) + "******" + card.Substring(12) : card;

    static string Plate(string plate) => (plate ?? "").Replace(" ", "").ToUpperInvariant();

    /// <summary>A record's detail gives its times as "yyyy-MM-dd HH:mm:ss", the form its page reads.</summary>
    static string DetailTime(DateTime? time) =>
        time?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    static string MaskCard(string card) =>
        string.IsNullOrEmpty(card) || card.Length < 8 ? card : card.Substring(0, 4) + new string('*', card.Length - 8) + card.Substring(card.Length - 4);

    static DateTime? ParseTime(string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time) ? time : null;

    static List<T> ReadList<T>(string json)
    {
        try
        {
            return string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<List<T>>(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static void ResolveSeedTimes(State state)
    {
        lock (state.Gate)
        {
            foreach (var bill in state.Bills)
            {
                bill.IssueDate = State.SeedTime(bill.IssueDate);
                bill.ExpiryDate = State.SeedTime(bill.ExpiryDate);
                bill.PaymentDate = State.SeedTime(bill.PaymentDate);
            }
            foreach (var record in state.HistoryRecords)
            {
                record.TimeIn = State.SeedTime(record.TimeIn);
                record.TimeOut = State.SeedTime(record.TimeOut);
                record.PaymentDate = State.SeedTime(record.PaymentDate);
            }
            foreach (var group in state.GroupBills)
            {
                group.RenewStartDate = State.SeedTime(group.RenewStartDate);
                group.RenewEndDate = State.SeedTime(group.RenewEndDate);
                if (group.UserGroupSetting?["expiryDate"] is JsonValue expiry)
                    group.UserGroupSetting["expiryDate"] = State.SeedTime((string)expiry);
            }
        }
    }

    // PDFs: one page a record, its lines as the record's data gives them.

    static IResult PdfResult(IEnumerable<List<string>> pages) =>
        Results.File(Pdf(pages), "application/pdf");

    public static byte[] Pdf(IEnumerable<List<string>> pages)
    {
        using var stream = new MemoryStream();
        var document = new Document(PageSize.A4);
        PdfWriter.GetInstance(document, stream);
        document.Open();
        bool first = true;
        foreach (var page in pages)
        {
            if (!first)
                document.NewPage();
            first = false;
            document.Add(new Paragraph(page[0], FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
            foreach (string line in page.Skip(1))
                document.Add(new Paragraph(line, FontFactory.GetFont(FontFactory.HELVETICA, 11)));
        }
        document.Close();
        return stream.ToArray();
    }

    static string Money(string currency, double amount) => currency + " " + amount.ToString("0.00", CultureInfo.InvariantCulture);

    static List<string> BillPage(string title, Bill b, string billTo)
    {
        var lines = new List<string>
        {
            title,
            b.CompanyName ?? "",
            b.CompanyAddress ?? "",
            "Bill no.: " + b.Id,
            "Bill to: " + billTo,
            "Car park: " + (b.BuildingName ?? b.LocationName ?? "-"),
            "Issued: " + (b.IssueDate ?? "-")
        };
        if (b.SeasonPassRenew != null)
            lines.Add("Season pass renewal " + (string)b.SeasonPassRenew["renewStartDate"] + " - " + (string)b.SeasonPassRenew["renewEndDate"]
                + ", card " + (b.AccessCardNumber ?? "-") + ", vehicle " + (b.VehicleNos ?? "-"));
        else if (b.InvoiceType == 3)
            lines.Add("Company pass renewal");
        else
            lines.Add("Parking fee");
        lines.Add("Sub total: " + Money(b.CurrencySymbol, b.SubTotal));
        lines.Add("Tax: " + Money(b.CurrencySymbol, b.TaxAmount));
        lines.Add("Total: " + Money(b.CurrencySymbol, b.Total));
        lines.Add(b.PaymentDate == null ? "Pay before: " + (b.ExpiryDate ?? "-") : "Paid: " + b.PaymentDate);
        return lines;
    }

    static List<string> GroupPage(GroupBill g)
    {
        string currency = (string)g.ParkingOperatorCompany?["currencySymbol"] ?? "";
        var lines = new List<string>
        {
            "PROFORMA INVOICE",
            (string)g.ParkingOperatorCompany?["name"] ?? "",
            (string)g.ParkingOperatorCompany?["address"] ?? "",
            "Group: " + g.UserGroupName,
            "Renewal: " + g.RenewStartDate + " - " + g.RenewEndDate
        };
        foreach (var rate in g.UserGroupRates?.AsArray() ?? new JsonArray())
        {
            int passes = rate?["renewSeasonPasses"]?.AsArray().Count ?? 0;
            lines.Add((string)rate?["rate"]?["name"] + ": " + passes + " pass(es), " + Money(currency, (double?)rate?["total"] ?? 0));
        }
        lines.Add("Sub total: " + Money(currency, g.SubTotal));
        lines.Add("Tax: " + Money(currency, g.Tax));
        lines.Add("Total: " + Money(currency, g.Total));
        return lines;
    }

    static List<string> RecordPage(HistoryRecord r) => new List<string>
    {
        "PARKING RECEIPT",
        r.CompanyName ?? "",
        r.CompanyAddress ?? "",
        "Receipt no.: " + r.InvoiceNo,
        "Car park: " + r.BuildingName + " (" + r.ParkingLotName + ")",
        "In: " + r.TimeIn + " at " + r.EntranceDeviceName,
        "Out: " + r.TimeOut + " at " + r.ExitDeviceName,
        "Vehicle: " + (r.VehicleNo ?? "-"),
        "Tax: " + Money(r.Currency, r.TaxAmount),
        "Total: " + Money(r.Currency, r.Total),
        "Paid: " + r.PaymentDate + ", card " + MaskCard(r.CardNumber)
    };

    static List<string> EInvoicePage(string documentId, string seller, JsonNode buyer, string currency, double total, string paymentDate) => new List<string>
    {
        "E-INVOICE",
        "Document: " + documentId,
        "Seller: " + seller,
        "Buyer: " + (string)buyer?["name"] + " (" + (string)buyer?["identityId"] + ")",
        "TIN: " + ((string)buyer?["tinNumber"] ?? "-"),
        "Total: " + Money(currency, total),
        "Paid: " + paymentDate
    };
}
