/*
 * Penalty invoice kinds and the channels that record a penalty. Channels start at 0 and kinds
 * start at 1.
 */
using System;

namespace EvmeZa.Object
{
    public enum PenaltyInvoiceType
    {
        NestedPenalty = 1,
        Normal = 2
    }
    public enum PenaltyInvoiceRecordChannel
    {
        Officer = 0,
        ParkingAppByUser = 1,
        ParkingAppByGroupAdmin = 2
    }
}
