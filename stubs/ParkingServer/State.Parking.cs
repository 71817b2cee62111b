// Stand-in for the app's backend: the car parks (buildings, their lots, channels and gates with
// their Bluetooth addresses, and each lot's casual rate), the season passes that open gates, and
// the parking sessions: a session is active from its entry until its exit, then it stays as
// history. Payments of casual parking are kept with the reference the gateway page shows; the
// gateway never pays one.
namespace ParkingServer;

public partial class State
{
    public List<Building> Buildings { get; set; } = new List<Building>();
    public List<GatePass> GatePasses { get; set; } = new List<GatePass>();
    public List<ParkingSession> ParkingSessions { get; } = new List<ParkingSession>();
    public List<ParkingPayment> ParkingPayments { get; } = new List<ParkingPayment>();

    int lastParkingSessionId = 5000;
    int lastParkingPaymentId = 7000;

    public int NextParkingSessionId() => ++lastParkingSessionId;
    public int NextParkingPaymentId() => ++lastParkingPaymentId;

    public IEnumerable<ParkingLot> Lots => Buildings.SelectMany(b => b.Lots);

    public ParkingLot FindLot(int lotId) => Lots.FirstOrDefault(l => l.Id == lotId);

    public Building BuildingOf(ParkingLot lot) => Buildings.First(b => b.Lots.Contains(lot));

    /// <summary>
    /// The lot and channel a gate belongs to, or nulls.
    /// </summary>
    public (ParkingLot Lot, ParkingChannel Channel, ParkingGate Gate) FindGate(int gateId)
    {
        foreach (var lot in Lots)
            foreach (var channel in lot.Channels)
                foreach (var gate in channel.Gates)
                    if (gate.Id == gateId)
                        return (lot, channel, gate);
        return (null, null, null);
    }

    public ParkingSession ActiveSession(int userId) =>
        ParkingSessions.FirstOrDefault(s => s.UserId == userId && s.IsActive);
}

public class Building
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int CompanyId { get; set; }
    public string CompanyName { get; set; }
    public string Address { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public bool IsOpenForPublic { get; set; }
    public string CurrencyCode { get; set; }
    public string CurrencySymbol { get; set; }
    public string TimeZone { get; set; }
    public List<ParkingLot> Lots { get; set; } = new List<ParkingLot>();
}

public class ParkingLot
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int TotalSpaces { get; set; }
    public bool IsSeasonPassOnly { get; set; }
    public ParkingRate Rate { get; set; }
    public List<ParkingChannel> Channels { get; set; } = new List<ParkingChannel>();
}

/// <summary>
/// A casual rate: the first FreeMinutes cost nothing; after that the first hour costs FirstHourFee
/// and each further hour begun HourlyFee, at most DailyMax for each 24 hours begun; tax is added
/// on top. ExitGracePeriod is the minutes left to leave after paying.
/// </summary>
public class ParkingRate
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int FreeMinutes { get; set; }
    public decimal FirstHourFee { get; set; }
    public decimal HourlyFee { get; set; }
    public decimal DailyMax { get; set; }
    public decimal TaxPercent { get; set; }
    public int ExitGracePeriod { get; set; } = 15;
}

public class ParkingChannel
{
    public int Id { get; set; }
    public int Level { get; set; } = 1;
    public List<ParkingGate> Gates { get; set; } = new List<ParkingGate>();
}

/// <summary>
/// Type 1 is an entrance, 2 an exit. Mac is the Bluetooth address the gate advertises by name.
/// </summary>
public class ParkingGate
{
    public int Id { get; set; }
    public int Type { get; set; }
    public int SerialNo { get; set; }
    public string Name { get; set; }
    public string Mac { get; set; }
}

/// <summary>
/// A season pass as the gates see it: whose, for which lot, until when (UTC), whether its
/// Bluetooth access is on and on which days ("0" Sunday to "6" Saturday, "7" holidays).
/// </summary>
public class GatePass
{
    public int SeasonPassId { get; set; }
    public int UserId { get; set; }
    public int LotId { get; set; }
    public int RateId { get; set; }
    public string RateName { get; set; }
    public string ExpiredDate { get; set; }
    public int IsBleAccess { get; set; } = 1;
    public string EffectiveOn { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Status is the app's ParkingEntryStatus: 0 new, 1 paid, 2 completed, 3 over the grace period
/// (replaced by a new session), 4 season pass completed. Times are as the app sent them (its
/// local clock, "yyyy-MM-dd HH:mm:ss").
/// </summary>
public class ParkingSession
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int LotId { get; set; }
    public int EntranceId { get; set; }
    public int ExitId { get; set; }
    public string TimeIn { get; set; }
    public string TimeOut { get; set; }
    public int Status { get; set; }
    public int SeasonPassId { get; set; }
    public int? PrevSessionId { get; set; }
    public string PaymentDate { get; set; }
    public decimal AmountPaid { get; set; }
    public int DurationMinutes { get; set; }
    public List<NestedRecord> NestedRecords { get; } = new List<NestedRecord>();

    public bool IsSeasonPass => SeasonPassId > 0;
    public bool IsActive => Status == 0 || Status == 1;
}

public class NestedRecord
{
    public int RecordType { get; set; }
    public int GateId { get; set; }
    public string Time { get; set; }
}

/// <summary>
/// What the gateway is asked to collect for a session. Paid is set only by a test.
/// </summary>
public class ParkingPayment
{
    public int InvoiceId { get; set; }
    public string Reference { get; set; }
    public int SessionId { get; set; }
    public decimal Amount { get; set; }
    public int DurationMinutes { get; set; }
    public decimal TaxAmount { get; set; }
    public bool Paid { get; set; }
    public string PaidOn { get; set; }
}
