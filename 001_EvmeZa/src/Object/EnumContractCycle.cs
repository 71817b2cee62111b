/*
 * Contract cycle lengths, numbered 1 to 4 from weekly to monthly.
 */
using System;

namespace EvmeZa.Object
{
    public enum EnumContractCycle
    {
        Weekly = 1,
        Biweekly = 2,
        SemiMonthly = 3,
        Monthly = 4
    }
}
