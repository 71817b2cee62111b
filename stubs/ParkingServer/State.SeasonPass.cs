// Stand-in for the app's backend: season passes. Operators sell passes (rates) at the buildings of
// their locations; a lot's floors have a number of bays. Company user groups buy for their staff.
// An application (approval) is made by a purchase or by joining a company; paying its invoice issues
// the passes. Uploaded files (S3 objects) are kept by key. Seeded from seed.seasonpass.json.
using System.Text.Json.Nodes;

namespace ParkingServer;

public partial class State
{
    public string CurrencySymbol { get; set; } = "RM";
    public List<PassOperator> PassOperators { get; set; } = new List<PassOperator>();
    public List<PassRate> PassRates { get; set; } = new List<PassRate>();
    public List<PassLocation> PassLocations { get; set; } = new List<PassLocation>();
    public List<UserGroup> UserGroups { get; set; } = new List<UserGroup>();
    public List<PassApproval> PassApprovals { get; set; } = new List<PassApproval>();
    public List<HeldPass> HeldPasses { get; set; } = new List<HeldPass>();
    public List<PassInvoice> PassInvoices { get; set; } = new List<PassInvoice>();
    public List<TermCondition> TermConditions { get; set; } = new List<TermCondition>();
    public List<ApplicationForm> ApplicationForms { get; set; } = new List<ApplicationForm>();
    /// <summary>
    /// User id → when the user agreed to e-invoices being issued.
    /// </summary>
    /// <summary>
    /// Uploaded files by "bucket/key".
    /// </summary>
    public Dictionary<string, byte[]> StoredFiles { get; } = new Dictionary<string, byte[]>();
    public HashSet<string> Buckets { get; } = new HashSet<string>();

    public PassRate FindRate(int id) => PassRates.FirstOrDefault(r => r.Id == id);

    public PassLocation FindPassLocation(int buildingId) => PassLocations.FirstOrDefault(l => l.BuildingId == buildingId);

    public PassLot FindPassLot(int lotId) => PassLocations.SelectMany(l => l.Lots).FirstOrDefault(l => l.LotId == lotId);

    public PassLocation LocationOfLot(int lotId) => PassLocations.FirstOrDefault(l => l.Lots.Any(x => x.LotId == lotId));

    public UserGroup FindUserGroup(int id) => UserGroups.FirstOrDefault(g => g.Id == id);

    /// <summary>
    /// Bays of a floor not taken by a pass that still holds one.
    /// </summary>
    public int LeftSpace(PassFloor floor) =>
        floor.Capacity - HeldPasses.Count(p => p.FloorId == floor.Id && p.HoldsBay);

    public int NextPassId() => HeldPasses.Count == 0 ? 1 : HeldPasses.Max(p => p.Id) + 1;
}

public class PassOperator
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string LogoUrl { get; set; }
}

/// <summary>
/// A pass an operator sells. ContractCycle: 1 weekly, 2 biweekly, 3 semi-monthly, 4 monthly.
/// PaymentOption: 1 online only, 2 online or offline. LostPassSettingId 0: no lost-pass reporting.
/// </summary>
public class PassRate
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int CompanyId { get; set; }
    public int ContractCycle { get; set; } = 4;
    public double ContractFee { get; set; }
    public double Deposit { get; set; }
    public double AdminFee { get; set; }
    public double SeasonCardFee { get; set; }
    public int TaxPercentage { get; set; }
    public double LostPassCompound { get; set; }
    public int LostPassSettingId { get; set; }
    public int PaymentOption { get; set; } = 2;
    public int? TAndCId { get; set; }
    public int? ApplicationFormId { get; set; }
    public List<int> EffectiveOn { get; set; } = new List<int>();
    public List<PriceTier> ChargeTiers { get; set; } = new List<PriceTier>();
}

public class PriceTier
{
    public int QuantityStart { get; set; }
    public int QuantityEnd { get; set; }
    public double Price { get; set; }
}

/// <summary>
/// One building of an operator's location, with the lots that sell passes.
/// </summary>
public class PassLocation
{
    public int LocationId { get; set; }
    public string LocationName { get; set; }
    public int BuildingId { get; set; }
    public string BuildingName { get; set; }
    public int CompanyId { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string TimeZone { get; set; } = "Asia/Kuala_Lumpur";
    public List<PassLot> Lots { get; set; } = new List<PassLot>();
}

/// <summary>
/// PublicRateIds are sold to anyone; CompanyRateIds only through a company user group.
/// </summary>
public class PassLot
{
    public int LotId { get; set; }
    public string LotName { get; set; }
    public List<PassFloor> Floors { get; set; } = new List<PassFloor>();
    public List<int> PublicRateIds { get; set; } = new List<int>();
    public List<int> CompanyRateIds { get; set; } = new List<int>();
}

public class PassFloor
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Capacity { get; set; }
}

/// <summary>
/// A tenant company's user group at an operator. Status is what a purchase is told: 0 open,
/// 11 no parking zone assigned, 21 setting pending approval, 22 setting expired, 23 pending
/// payment, 24 payment pending approval.
/// </summary>
public class UserGroup
{
    public int Id { get; set; }
    public string DisplayId { get; set; }
    public int CompanyId { get; set; }
    public string Name { get; set; }
    public int Status { get; set; }
    public DateTime? SettingExpiry { get; set; }
    public bool IsGroupPassEnabled { get; set; } = true;
    public List<int> AdminUserIds { get; set; } = new List<int>();
    public List<int> MemberUserIds { get; set; } = new List<int>();
    public int AvailablePass { get; set; }
    public int MaxAdvancedPaymentCycle { get; set; } = 1;
    public int AdvancedPaymentCycle { get; set; }
    public List<GroupLocation> Locations { get; set; } = new List<GroupLocation>();
}

public class GroupLocation
{
    public int Id { get; set; }
    public string Name { get; set; }
    public List<GroupBuilding> Buildings { get; set; } = new List<GroupBuilding>();
}

public class GroupBuilding
{
    public int Id { get; set; }
    public string Name { get; set; }
    public List<int> LotIds { get; set; } = new List<int>();
}

/// <summary>
/// An application. ApprovalType: 1 join company, 2 purchase (public or company group),
/// 3 individual company pass. Status is the app's PassApprovalStatus.
/// </summary>
public class PassApproval
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int ApprovalType { get; set; }
    public int Status { get; set; }
    public int RateId { get; set; }
    public int? UserGroupId { get; set; }
    public bool IsIndividual { get; set; }
    public int LocationId { get; set; }
    public int BuildingId { get; set; }
    public int FloorId { get; set; }
    public int LotId { get; set; }
    public int Quantity { get; set; }
    public int Cycles { get; set; } = 1;
    public string Name { get; set; }
    public string Address { get; set; }
    public int InvoiceId { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public string UpdatedBy { get; set; }
    public string RejectReason { get; set; }
    public JsonNode Form { get; set; }
}

/// <summary>
/// A pass issued to an application. Status is the app's UsedSeasonPassStatus; EndDate is its last
/// valid day.
/// </summary>
public class HeldPass
{
    public int Id { get; set; }
    public int ApprovalId { get; set; }
    public int OwnerUserId { get; set; }
    public int? UsedById { get; set; }
    public string UsedByName { get; set; }
    public string UsedByPhone { get; set; }
    public int BuildingId { get; set; }
    public int LotId { get; set; }
    public int FloorId { get; set; }
    public int Status { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string AccessCardNumber { get; set; }
    public List<string> VehicleNos { get; set; } = new List<string>();
    public string ParkingBayName { get; set; }
    public int? TerminateReasonOption { get; set; }
    public string TerminateReason { get; set; }

    /// <summary>
    /// Active, pending approval, pending a card change or pending termination: it still takes a bay.
    /// </summary>
    public bool HoldsBay => Status == 1 || Status == 2 || Status == 4 || Status == 5;
}

/// <summary>
/// InvoiceType: 0 purchase, 2 lost card. Status: 0 unpaid, 1 paid, 2 proof sent (pending
/// verification), 3 cancelled.
/// </summary>
public class PassInvoice
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int ApprovalId { get; set; }
    public int? SeasonPassId { get; set; }
    public int InvoiceType { get; set; }
    public int Status { get; set; }
    public string InvoiceNo { get; set; }
    public PassPrice Price { get; set; }
    public string ProofKey { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime? PaidUtc { get; set; }

    public double Total => Price?.TotalAfterTax ?? 0;
}

/// <summary>
/// A priced purchase (see SeasonPassRules.Price).
/// </summary>
public class PassPrice
{
    public int Quantity { get; set; }
    public int Cycles { get; set; }
    public double UnitPrice { get; set; }
    public double ContractFee { get; set; }
    public double AdvancedContractFee { get; set; }
    public double Deposit { get; set; }
    public double AdminFee { get; set; }
    public double SeasonCardFee { get; set; }
    public double Tax { get; set; }
    public double TotalBeforeTax { get; set; }
    public double TotalAfterTax { get; set; }
}

public class TermCondition
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public Dictionary<string, string> Contents { get; set; } = new Dictionary<string, string>();
}

/// <summary>
/// An application form: its fields exactly as the app reads them.
/// </summary>
public class ApplicationForm
{
    public int Id { get; set; }
    public JsonArray Fields { get; set; }
}
