/*
 * Payment transaction states whose numbers do not follow the declared order: Reversed is 9 and
 * comes after ReversalPending at 31. Missing and internal-error results are negative.
 */
using System;

namespace EvmeZa.Object
{
    public enum TxnStatus
    {
        Success = 0,
        Fail = 1,
        Pending = 2,
        Refund = 10,
        Authorized = 15,
        Captured = 16,
        ReversalPending = 31,
        Reversed = 9,
        NotExist = -1,
        InternalSystemError = -2
    }
}
