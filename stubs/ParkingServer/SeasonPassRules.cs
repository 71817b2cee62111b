// Stand-in for the app's backend: the season pass rules the endpoints share. Pricing a purchase
// (charge tiers, quantity, advance cycles, admin fee, tax, deposit), the validity of issued passes,
// the end of a terminated pass and the buttons an application's status allows.
namespace ParkingServer;

public static class SeasonPassRules
{
    // Codes the app reads for a purchase it can't make.
    public const int CodeSettingExpired = 8;
    public const int CodeQuantityExceeded = 10;
    public const int CodeTierError = 11;
    public const int CodeGroupPassUnavailable = 12;

    // PassApprovalStatus
    public const int Active = 1;
    public const int PendingApprove = 2;
    public const int Rejected = 3;
    public const int PendingChangeCard = 4;
    public const int PendingTerminate = 5;
    public const int PartialTerminated = 6;
    public const int PendingPayment = 7;
    public const int Expired = 8;
    public const int UserCancelled = 10;

    // Invoice status
    public const int Unpaid = 0;
    public const int Paid = 1;
    public const int PendingVerification = 2;
    public const int Cancelled = 3;

    /// <summary>
    /// Prices quantity passes paid cycles contract cycles ahead. The unit price is the charge tier
    /// covering the quantity (the rate's contract fee when it has no tiers); a quantity outside
    /// every tier is refused with CodeTierError. Contract fees and the card fee are per pass, the
    /// admin fee once a purchase; tax applies to all but the deposit. Amounts are rounded to cents.
    /// </summary>
    public static PassPrice Price(PassRate rate, int quantity, int cycles, out int code)
    {
        code = 0;
        if (quantity < 1 || cycles < 1)
        {
            code = (int)ResultCode.InvalidRequest;
            return null;
        }

        double unit = rate.ContractFee;
        if (rate.ChargeTiers.Count > 0)
        {
            var tier = rate.ChargeTiers.FirstOrDefault(t => t.QuantityStart <= quantity && quantity <= t.QuantityEnd);
            if (tier == null)
            {
                code = CodeTierError;
                return null;
            }
            unit = tier.Price;
        }

        var price = new PassPrice
        {
            Quantity = quantity,
            Cycles = cycles,
            UnitPrice = unit,
            ContractFee = Round(unit * quantity),
            AdvancedContractFee = Round(unit * quantity * (cycles - 1)),
            Deposit = Round(rate.Deposit * quantity),
            AdminFee = Round(rate.AdminFee),
            SeasonCardFee = Round(rate.SeasonCardFee * quantity)
        };
        double taxable = price.ContractFee + price.AdvancedContractFee + price.AdminFee + price.SeasonCardFee;
        price.Tax = Round(taxable * rate.TaxPercentage / 100.0);
        price.TotalBeforeTax = Round(taxable + price.Deposit);
        price.TotalAfterTax = Round(price.TotalBeforeTax + price.Tax);
        return price;
    }

    static double Round(double value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The first day after count contract cycles from start (1 weekly, 2 biweekly, 3 semi-monthly
    /// as half months, 4 monthly).
    /// </summary>
    public static DateTime AddCycles(DateTime start, int contractCycle, int count)
    {
        switch (contractCycle)
        {
            case 1: return start.AddDays(7 * count);
            case 2: return start.AddDays(14 * count);
            case 3: return start.AddMonths(count / 2).AddDays(count % 2 * 15);
            default: return start.AddMonths(count);
        }
    }

    /// <summary>
    /// The last valid day of a pass starting on start and paid cycles ahead.
    /// </summary>
    public static DateTime ValidUntil(DateTime start, int contractCycle, int cycles) =>
        AddCycles(start.Date, contractCycle, cycles).AddDays(-1);

    /// <summary>
    /// A pass terminated on today stays valid to the end of the cycle today falls in, but never
    /// past the day it was paid up to.
    /// </summary>
    public static DateTime TerminationExpiry(HeldPass pass, int contractCycle, DateTime today)
    {
        int count = 1;
        while (AddCycles(pass.StartDate.Date, contractCycle, count) <= today.Date)
            count++;
        var end = AddCycles(pass.StartDate.Date, contractCycle, count).AddDays(-1);
        return end < pass.EndDate ? end : pass.EndDate;
    }

    /// <summary>
    /// The buttons an application's detail page shows, from its status, its passes and its invoice.
    /// </summary>
    public static PassButtons Buttons(PassApproval approval, PassRate rate, PassInvoice invoice, IList<HeldPass> passes)
    {
        bool inUse = approval.Status == Active || approval.Status == PartialTerminated;
        bool hasActive = passes.Any(p => p.Status == 1);
        bool isGroup = approval.UserGroupId != null && !approval.IsIndividual && approval.ApprovalType == 2;
        return new PassButtons
        {
            ShowPay = approval.Status == PendingPayment && invoice != null && invoice.Status == Unpaid,
            ShowInvoice = approval.Status == PendingPayment && invoice != null,
            ShowManage = inUse && hasActive,
            ReportLostCard = inUse && hasActive && !isGroup && rate != null && rate.LostPassSettingId != 0,
            Terminate = inUse && hasActive,
            Manage = inUse && hasActive && isGroup
        };
    }
}

public class PassButtons
{
    public bool ShowPay { get; set; }
    public bool ShowInvoice { get; set; }
    public bool ShowManage { get; set; }
    public bool ReportLostCard { get; set; }
    public bool Terminate { get; set; }
    public bool Manage { get; set; }
}
