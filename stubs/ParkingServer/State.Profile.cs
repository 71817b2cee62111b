// Stand-in for the app's backend: what the profile area keeps (support offices, the users' saved
// payment cards, e-invoice buyer details, notifications, penalties and the penalty invoices made to pay them, the app's
// texts in other languages), seeded from seed.profile.json.
namespace ParkingServer;

public partial class State
{
    public List<SupportOffice> SupportOffices { get; set; } = new List<SupportOffice>();
    public List<PaymentCard> PaymentCards { get; set; } = new List<PaymentCard>();
    public List<UserNotification> Notifications { get; set; } = new List<UserNotification>();
    public List<Penalty> Penalties { get; set; } = new List<Penalty>();
    public List<PenaltyInvoice> PenaltyInvoices { get; set; } = new List<PenaltyInvoice>();

    /// <summary>The users' saved e-invoice buyer details.</summary>
    public List<EInvoiceBuyer> EInvoiceBuyers { get; set; } = new List<EInvoiceBuyer>();

    /// <summary>Language files as the app reads them: { languageCode, version, data: [{ textkey, description }] }.</summary>
    public List<System.Text.Json.Nodes.JsonObject> Languages { get; set; } = new List<System.Text.Json.Nodes.JsonObject>();

    /// <summary>
    /// What the payment gateway reports once a penalty invoice is paid. No endpoint calls it:
    /// the gateway stand-in never takes a payment, so only a test does.
    /// </summary>
    public void MarkPenaltyInvoicePaid(int invoiceId)
    {
        lock (Gate)
            PenaltyInvoices.First(i => i.Id == invoiceId).IsPaidAtGateway = true;
    }

    /// <summary>
    /// The support office deleting an account the user asked to delete (the app only mails the
    /// request): the user is gone and their sessions end. No endpoint calls it.
    /// </summary>
    public void DeleteAccount(string username)
    {
        lock (Gate)
        {
            var user = FindUser(username);
            Users.Remove(user);
            foreach (var session in Sessions.Values.Where(s => s.UserId == user.Id))
                session.Ended = true;
        }
    }
}

public class EInvoiceBuyer
{
    public int UserId { get; set; }
    /// <summary>The details as the app reads them (UserEInvoiceInfo's fields).</summary>
    public System.Text.Json.Nodes.JsonObject Info { get; set; }
}

public class SupportOffice
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string LogoUrl { get; set; }
}

/// <summary>
/// A card the user paid with. Type: 1 Touch 'n Go, 2 Visa, 3 Mastercard, 4 MyDebit.
/// </summary>
public class PaymentCard
{
    public int UserId { get; set; }
    public string CardNo { get; set; }
    public int Type { get; set; }
}

public class UserNotification
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// 1 resident bill, 2 company bulk bill, 3 to 6 pass applications and their outcomes.
    /// </summary>
    public int Type { get; set; }
    public int EntityTableId { get; set; }
    public string SeasonPassName { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public string CreatedDate { get; set; }
    public string ViewDate { get; set; }
    public bool IsDeleted { get; set; }
}

/// <summary>
/// A penalty charged to a user at a building (BuildingId 0: none recorded). Locked while an
/// invoice (the user's pending one, or one an officer holds) covers it; paid through an invoice.
/// </summary>
public class Penalty
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int BuildingId { get; set; }
    public int ParkingLotId { get; set; }
    public string BuildingName { get; set; }
    public string LocationName { get; set; }
    public string OperatorCompanyName { get; set; }
    public string OperatorCompanyAddress { get; set; }
    public string Description { get; set; }
    public double Amount { get; set; }
    public string TaxId { get; set; }
    public int TaxPercentage { get; set; }
    public bool IsLocked { get; set; }
    public int? InvoiceId { get; set; }
    public bool IsPaid { get; set; }
}

public class PenaltyInvoice
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public List<int> PenaltyIds { get; set; } = new List<int>();
    public string CurrencySymbol { get; set; }
    public double Amount { get; set; }
    public string CreatedDate { get; set; }
    /// <summary>Set only by MarkPenaltyInvoicePaid (a test); never read from a seed.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsPaidAtGateway { get; set; }
    /// <summary>
    /// Pending until the app reports the payment's outcome: then paid or cancelled.
    /// </summary>
    public string Status { get; set; } = "pending";
    public string PaidBy { get; set; }
    public string PaymentDate { get; set; }
}
