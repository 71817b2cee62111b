/*
 * A car park lot as the server gives it for an entry by QR: its building, channels and gates, the
 * user's season pass there (null when the user holds none), whether only pass holders may enter,
 * and where the building stands.
 */
namespace EvmeZa.Object
{
    public class ParkingLotAccessObj : SPassLotGateData
    {
        public int companyId { get; set; }
        public bool isSeasonPassOnly { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
