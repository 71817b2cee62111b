/*
 * Parking screen states, numbered implicitly 0 to 5 in the order declared.
 */
namespace EvmeZa.Pages
{
    public enum ParkingState
    {
        Default,
        SeasonPassDefault,
        NonBLEDefault,
        BasicEntryCalculated,
        BasicEntryCountdown,
        BasicEntryReceipt
    }
}
