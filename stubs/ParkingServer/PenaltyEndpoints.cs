// Stand-in for the app's backend: the user's penalties and paying them. Penalties chosen together
// become one invoice, refused when one is paid already (13), locked by another invoice (26), has
// no building (27), or when they span buildings (28); the invoice locks them. Its payment data
// sends the app to the gateway stand-in; when the app then reports back, an invoice the gateway
// marked paid pays its penalties, any other is cancelled and frees them. Receipts of paid invoices
// come as PDF files made from their data.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ParkingServer;

public static class PenaltyEndpoints
{
    const ResultCode PaymentCompleted = (ResultCode)13;
    const ResultCode PenaltyInvoiceLocked = (ResultCode)26;
    const ResultCode PenaltyNoBuilding = (ResultCode)27;
    const ResultCode PenaltyMultipleBuilding = (ResultCode)28;

    public static void Map(WebApplication app, State state)
    {
        app.MapPost("/api/user-penalty/unpaid", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var unpaid = state.Penalties.Where(p => p.UserId == session.UserId && !p.IsPaid).OrderBy(p => p.Id).ToList();
                if (unpaid.Count == 0)
                    return Api.Fail(ResultCode.NoRecordFound, "No unpaid penalty");

                var user = state.Users.First(u => u.Id == session.UserId);
                return Api.Ok(unpaid.Select(p => new
                {
                    id = p.Id,
                    parkingLotId = p.ParkingLotId,
                    isAdmin = false,
                    usedBy = p.UserId,
                    taxId = p.TaxId,
                    taxPercentage = p.TaxPercentage,
                    IsAllowPayment = !p.IsLocked && p.BuildingId > 0,
                    operatorCompanyName = p.OperatorCompanyName,
                    operatorCompanyAddress = p.OperatorCompanyAddress,
                    locationName = p.LocationName,
                    buildingName = p.BuildingName,
                    billTo = user.FullName,
                    description = p.Description,
                    currencySymbol = "MYR",
                    amount = p.Amount
                }));
            }
        });

        app.MapPost("/api/user-penalty/paid", (HttpRequest request) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var paid = PaidRows(state, session.UserId).ToList();
                return paid.Count == 0 ? Api.Fail(ResultCode.NoRecordFound, "No paid penalty") : Api.Ok(paid);
            }
        });

        app.MapPost("/api/user-penalty/create-penalty-invoice", async (HttpRequest request) =>
        {
            List<int> ids;
            string currency;
            try
            {
                using var body = JsonDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                ids = body.RootElement.GetProperty("penaltyIds").EnumerateArray().Select(i => i.GetInt32()).Distinct().ToList();
                currency = body.RootElement.TryGetProperty("currencySymbol", out var c) ? c.GetString() : "MYR";
            }
            catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                return Api.Fail(ResultCode.InvalidRequest, "Invalid request");
            }

            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var penalties = state.Penalties.Where(p => p.UserId == session.UserId && ids.Contains(p.Id)).ToList();
                if (ids.Count == 0 || penalties.Count != ids.Count)
                    return Api.Fail(ResultCode.InvalidRequest, "Unknown penalty");
                if (penalties.Any(p => p.IsPaid))
                    return Api.Fail(PaymentCompleted, "Penalty already paid");
                if (penalties.Any(p => p.IsLocked))
                    return Api.Fail(PenaltyInvoiceLocked, "Penalty is locked by another invoice");
                if (penalties.Any(p => p.BuildingId <= 0))
                    return Api.Fail(PenaltyNoBuilding, "Penalty has no building");
                if (penalties.Select(p => p.BuildingId).Distinct().Count() > 1)
                    return Api.Fail(PenaltyMultipleBuilding, "Penalties of more than one building");

                var invoice = new PenaltyInvoice
                {
                    Id = state.PenaltyInvoices.Select(i => i.Id).DefaultIfEmpty(1000).Max() + 1,
                    UserId = session.UserId,
                    PenaltyIds = ids,
                    CurrencySymbol = currency ?? "MYR",
                    Amount = penalties.Sum(p => p.Amount),
                    CreatedDate = Api.ServerTime(DateTime.UtcNow)
                };
                state.PenaltyInvoices.Add(invoice);
                penalties.ForEach(p => { p.IsLocked = true; p.InvoiceId = invoice.Id; });
                return Api.Ok(new { id = invoice.Id });
            }
        });

        app.MapPost("/api/user-penalty/get-payment-data/{invoiceId:int}", (HttpRequest request, int invoiceId) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var invoice = state.PenaltyInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == session.UserId);
                if (invoice == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Invoice not found");
                if (invoice.Status != "pending")
                    return Api.Fail(PaymentCompleted, "Invoice is not awaiting payment");

                string reference = "PEN-" + invoice.Id;
                string content = JsonSerializer.Serialize(new
                {
                    reference,
                    invoiceId = invoice.Id,
                    amount = invoice.Amount.ToString("0.00", CultureInfo.InvariantCulture),
                    currency = invoice.CurrencySymbol
                });
                return Api.Ok(new
                {
                    url = $"{request.Scheme}://{request.Host}/gateway/pay?ref={reference}",
                    content = Encrypt(content),
                    invoiceId = invoice.Id
                });
            }
        });

        app.MapPost("/api/user-penalty/update-payment-online/{invoiceId:int}", (HttpRequest request, int invoiceId) =>
        {
            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var invoice = state.PenaltyInvoices.FirstOrDefault(i => i.Id == invoiceId && i.UserId == session.UserId);
                if (invoice == null)
                    return Api.Fail(ResultCode.NoRecordFound, "Invoice not found");

                if (invoice.Status == "pending")
                {
                    var penalties = state.Penalties.Where(p => invoice.PenaltyIds.Contains(p.Id)).ToList();
                    if (invoice.IsPaidAtGateway)
                    {
                        invoice.Status = "paid";
                        invoice.PaidBy = state.Users.First(u => u.Id == invoice.UserId).FullName;
                        invoice.PaymentDate = Api.ServerTime(DateTime.UtcNow);
                        penalties.ForEach(p => { p.IsPaid = true; p.IsLocked = false; });
                    }
                    else
                    {
                        invoice.Status = "cancelled";
                        penalties.ForEach(p => { p.IsLocked = false; p.InvoiceId = null; });
                    }
                }
                return Api.Ok(invoice.Status == "paid");
            }
        });

        app.MapPost("/api/Receipt/user-penalty", async (HttpRequest request) =>
        {
            List<int> ids;
            try
            {
                using var body = JsonDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                ids = body.RootElement.GetProperty("invoiceList").EnumerateArray().Select(i => i.GetInt32()).ToList();
            }
            catch (Exception ex) when (ex is JsonException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                return Api.Fail(ResultCode.InvalidRequest, "Invalid request");
            }

            lock (state.Gate)
            {
                var session = Api.Authorize(request, state, out var refusal);
                if (session == null)
                    return refusal;

                var rows = PaidRows(state, session.UserId).Where(r => ids.Contains(r.penaltyInvoiceId)).ToList();
                if (rows.Count == 0)
                    return Results.NotFound();

                var lines = new List<string> { "Penalty receipt" };
                foreach (var row in rows)
                {
                    lines.Add("");
                    lines.Add($"Receipt no.: PEN-{row.penaltyInvoiceId}");
                    lines.Add($"{row.operatorCompanyName}, {row.buildingName}");
                    lines.Add($"Bill to: {row.billTo}");
                    lines.Add($"Description: {row.description}");
                    lines.Add($"Amount: {row.currencySymbol} {row.amount.ToString("0.00", CultureInfo.InvariantCulture)}");
                    lines.Add($"Paid by: {row.payBy} on {row.paymentDate}");
                }
                return Results.File(BillingEndpoints.Pdf(new[] { lines }), "application/pdf", "PenaltyReceipt.pdf");
            }
        });
    }

    record PaidRow(int penaltyInvoiceId, string operatorCompanyName, string operatorCompanyAddress, string locationName,
        string buildingName, string billTo, string payBy, string description, string currencySymbol, double amount,
        string paymentDate, bool isShowReceipt);

    /// <summary>
    /// One row per paid penalty, under the invoice that paid it.
    /// </summary>
    static IEnumerable<PaidRow> PaidRows(State state, int userId)
    {
        var user = state.Users.First(u => u.Id == userId);
        return state.Penalties.Where(p => p.UserId == userId && p.IsPaid)
            .Select(p => (Penalty: p, Invoice: state.PenaltyInvoices.First(i => i.Id == p.InvoiceId)))
            .OrderByDescending(x => x.Invoice.PaymentDate)
            .Select(x => new PaidRow(x.Invoice.Id, x.Penalty.OperatorCompanyName, x.Penalty.OperatorCompanyAddress,
                x.Penalty.LocationName, x.Penalty.BuildingName, user.FullName, x.Invoice.PaidBy, x.Penalty.Description,
                x.Invoice.CurrencySymbol, x.Penalty.Amount, x.Invoice.PaymentDate, true));
    }

    /// <summary>
    /// The app's payment-content cipher: AES-128-CBC, zero padding, key from the shared secret,
    /// sent as base64 of the IV followed by the blocks.
    /// </summary>
    static string Encrypt(string text)
    {
        byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("EvmeZa.ParkingQR.v1"))[..16];
        using var aes = Aes.Create();
        aes.Key = key;
        aes.GenerateIV();
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV, PaddingMode.Zeros);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
    }
}
