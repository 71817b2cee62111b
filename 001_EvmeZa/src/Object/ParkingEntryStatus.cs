/*
 * Parking entry stages numbered 0 to 4, with Error held at -1.
 */
using System;

namespace EvmeZa.Object
{
    public enum ParkingEntryStatus
    {
        New = 0,
        Paid = 1,
        Completed = 2,
        OverGracePeriod = 3,
        SeasonPassComplete = 4,

        Error = -1
    }
}
