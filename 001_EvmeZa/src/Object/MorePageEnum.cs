/*
 * Entries on the More page, numbered 1 to 5.
 */
using System;

namespace EvmeZa.Object
{
    public enum MorePageEnum
    {
        Bill = 1,
        Settings = 2,
        Penalty = 3,
        FAQ = 4,
        ContactParkingOffice = 5
    }
}
