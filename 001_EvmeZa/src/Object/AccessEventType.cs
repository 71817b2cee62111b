/*
 * Gate access outcomes numbered 6 to 9, with none at -1.
 */
using System;

namespace EvmeZa.Object
{
    public enum AccessEventType
    {
        none = -1,

        granted = 6,
        denied = 7,
        bleConnectionFail = 8,

        userCancelled = 9
    }
}
