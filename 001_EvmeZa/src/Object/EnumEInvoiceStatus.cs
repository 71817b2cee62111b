/*
 * E-invoice request states, from not yet requested at 1 through to failed at 8.
 */
using System;

namespace EvmeZa.Object
{
    public enum EnumEInvoiceStatus
    {
        NotYetRequest = 1,
        Request = 2,
        Validated = 3,
        Invalid = 4,
        Cancelled = 5,
        Rejected = 6,
        Submitted = 7,
        Failed = 8
    }
}
