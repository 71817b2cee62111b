/*
 * Small records nested in other server objects: the lot record an offline entry keeps, and the
 * country of an operator company with its currency.
 */
namespace EvmeZa.Object
{
    /// <summary>
    /// The lot record an offline parking entry keeps; the app reads nothing of it.
    /// </summary>
    public class ParkingLotReturnObj
    {
    }

    public class ParkingLotCompanyCountryObj
    {
        public string currencyCode { get; set; }
        public string currencySymbol { get; set; }
    }
}
