// Stand-in for the app's backend: bills, renewal invoices, parking records with their receipts,
// e-invoice requests and the state/country lists, seeded from seed.billing.json. Seed dates may be
// written relative to the server's start, "today-3 10:15:00" (three days ago at that time), so
// due dates and filters stay meaningful whenever the server runs.
using System.Globalization;
using System.Text.Json.Nodes;

namespace ParkingServer;

public partial class State
{
    public List<Bill> Bills { get; set; } = new List<Bill>();
    public List<GroupBill> GroupBills { get; set; } = new List<GroupBill>();
    public List<BillInvoice> BillInvoices { get; set; } = new List<BillInvoice>();
    public List<HistoryRecord> HistoryRecords { get; set; } = new List<HistoryRecord>();
    /// <summary>
    /// The UTC date each user agreed to e-invoicing, by user id.
    /// </summary>
    public Dictionary<int, string> EInvoiceConsentDates { get; set; } = new Dictionary<int, string>();
    public JsonNode StateList { get; set; }
    public JsonNode CountryNameList { get; set; }

    /// <summary>
    /// Marks a renewal invoice paid, as the payment gateway would: its bills become paid bills (a
    /// group's invoice becomes one paid company renewal bill). Only tests call this; the server's
    /// gateway stand-in never pays. Call with Gate held.
    /// </summary>
    public BillInvoice PayBillInvoice(int invoiceId, DateTime utc)
    {
        var invoice = BillInvoices.FirstOrDefault(i => i.Id == invoiceId && i.PaidUtc == null);
        if (invoice == null)
            return null;

        invoice.PaidUtc = utc;
        string paid = Api.ServerTime(utc);
        foreach (var bill in Bills.Where(b => invoice.BillIds.Contains(b.Id)))
        {
            bill.PaymentDate = paid;
            bill.PaymentMethod = 0;
            bill.OfflinePaymentStatus = null;
        }

        var group = GroupBills.FirstOrDefault(g => g.UserGroupId == invoice.UserGroupId && g.PaidUtc == null);
        if (group != null)
        {
            group.PaidUtc = utc;
            var company = group.ParkingOperatorCompany;
            Bills.Add(new Bill
            {
                Id = Bills.Count == 0 ? 1 : Bills.Max(b => b.Id) + 1,
                UserId = group.UserId,
                InvoiceType = 3,
                IssueDate = paid,
                PaymentDate = paid,
                PaymentMethod = 0,
                CompanyId = (int?)company?["companyId"] ?? 0,
                CompanyName = (string)company?["name"],
                CompanyAddress = (string)company?["address"],
                CurrencySymbol = (string)company?["currencySymbol"],
                SubTotal = group.SubTotal,
                TaxAmount = group.Tax,
                Total = group.Total,
                IsAllowExportInvoiceReceipt = true,
                EInvoiceStatus = 1,
                IsEInvoiceEnable = 1,
                EInvoiceRequestMaxDays = 30
            });
        }
        return invoice;
    }

    /// <summary>
    /// "today-N HH:mm:ss" or "today+N ..." becomes a server time N days before or after today.
    /// </summary>
    public static string SeedTime(string value)
    {
        if (value == null || !value.StartsWith("today", StringComparison.Ordinal))
            return value;

        string[] parts = value.Split(' ', 2);
        int days = parts[0].Length > 5 ? int.Parse(parts[0].Substring(5), CultureInfo.InvariantCulture) : 0;
        var time = parts.Length > 1 ? TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture) : TimeSpan.Zero;
        return Api.ServerTime(DateTime.UtcNow.Date.AddDays(days) + time);
    }
}

/// <summary>
/// One bill of a user: a season pass renewal (SeasonPassRenew set), a company group renewal
/// (InvoiceType 3) or a parking fee (InvoiceType null). Unpaid while PaymentDate is null.
/// </summary>
public class Bill
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int? InvoiceType { get; set; }
    public int? ApprovalType { get; set; }
    public int? ContractCycle { get; set; }
    public string IssueDate { get; set; }
    public string ExpiryDate { get; set; }
    public string PaymentDate { get; set; }
    public string PaymentTimezone { get; set; } = "Asia/Kuala_Lumpur";
    public int? PaymentMethod { get; set; }
    public int CompanyId { get; set; }
    public string CompanyName { get; set; }
    public string CompanyAddress { get; set; }
    public string LocationName { get; set; }
    public int BuildingId { get; set; }
    public string BuildingName { get; set; }
    public string CurrencySymbol { get; set; } = "RM";
    public double SubTotal { get; set; }
    public double TaxRate { get; set; }
    public double TaxAmount { get; set; }
    public double Total { get; set; }
    public double ContractFee { get; set; }
    public double ContractFeeTax { get; set; }
    public double TotalContractFee { get; set; }
    public double MiscellaneousFee { get; set; }
    public double MiscellaneousTaxFee { get; set; }
    public double TotalMiscellaneousFee { get; set; }
    public bool IsNestedParking { get; set; }
    public int ParkingRateId { get; set; }
    public string ParkingRateName { get; set; }
    public int ParkingLotId { get; set; }
    public string AccessCardNumber { get; set; }
    public string VehicleNos { get; set; }
    public JsonNode UserGroup { get; set; }
    public JsonNode NestedParking { get; set; }
    public JsonNode SeasonPassRenew { get; set; }
    public int? OfflinePaymentStatus { get; set; }
    public string OfflinePaymentRejectReason { get; set; }
    public bool IsAllowOnlinePayment { get; set; } = true;
    public int? SeasonPassPaymentOption { get; set; } = 2;
    public bool IsAllowExportInvoiceReceipt { get; set; } = true;
    public int? EInvoiceStatus { get; set; }
    public string DocumentId { get; set; }
    public int IsEInvoiceEnable { get; set; }
    public int? EInvoiceRequestMaxDays { get; set; }
    /// <summary>
    /// The buyer details of the e-invoice requested for this bill, with its request date.
    /// </summary>
    public JsonNode EInvoice { get; set; }
}

/// <summary>
/// A company group's renewal of its passes, paid by the group's admin (UserId) as one bill. The
/// operator, setting and rate parts go to the app as they are.
/// </summary>
public class GroupBill
{
    public int UserGroupId { get; set; }
    public int UserId { get; set; }
    public string UserGroupName { get; set; }
    public JsonNode ParkingOperatorCompany { get; set; }
    public JsonNode UserGroupSetting { get; set; }
    public JsonNode UserGroupRates { get; set; }
    public double Tax { get; set; }
    public double SubTotal { get; set; }
    public double Total { get; set; }
    public double ContractFee { get; set; }
    public double ContractFeeTax { get; set; }
    public double MiscellaneousFee { get; set; }
    public double MiscellaneousTaxFee { get; set; }
    public string RenewStartDate { get; set; }
    public string RenewEndDate { get; set; }
    public int Status { get; set; } = 1;
    public int? OfflinePaymentStatus { get; set; }
    public string OfflinePaymentRejectReason { get; set; }
    public DateTime? PaidUtc { get; set; }
}

/// <summary>
/// The invoice a renewal creates for its bills (or its group), paid online through the gateway
/// or offline with a proof the parking office verifies.
/// </summary>
public class BillInvoice
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public List<int> BillIds { get; set; } = new List<int>();
    public int? UserGroupId { get; set; }
    public double Total { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime? PaidUtc { get; set; }
    public string ProofFileName { get; set; }
    public byte[] Proof { get; set; }
}

/// <summary>
/// One parking session at a car park. Rate type 1 is a casual (public) parking, paid at exit and
/// receipted; 2 is a season pass entry. UserId 0 is a parking made without an account, found only
/// by a receipt search.
/// </summary>
public class HistoryRecord
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int BuildingId { get; set; }
    public string BuildingName { get; set; }
    public string CompanyName { get; set; }
    public string CompanyAddress { get; set; }
    public int ParkingLotId { get; set; }
    public string ParkingLotName { get; set; }
    public string EntranceDeviceName { get; set; }
    public string ExitDeviceName { get; set; }
    public string TimeIn { get; set; }
    public string TimeOut { get; set; }
    public int ParkingRateType { get; set; }
    public string Currency { get; set; } = "RM";
    public double Total { get; set; }
    public double Discount { get; set; }
    public double TaxAmount { get; set; }
    public string PaymentDate { get; set; }
    public int PaymentMethod { get; set; }
    public string CardNumber { get; set; }
    public string VehicleNo { get; set; }
    public string InvoiceNo { get; set; }
    public int ParkingEntryStatus { get; set; }
    public int? EInvoiceStatus { get; set; }
    public string DocumentId { get; set; }
    public int IsEInvoiceEnable { get; set; }
    public int? EInvoiceRequestMaxDays { get; set; }
    public JsonNode EInvoice { get; set; }
}
