/*
 * Gate device kinds, numbered implicitly from 0, and connection results. In the results, 0 is
 * success, the other outcomes are negative, and bleBusy is 3.
 */
using System;

namespace EvmeZa.Object
{
    public enum GateDeviceType
    {
        BLE2,
        LPR,
        TNG
    }

    public enum ConnectStatus
    {
        none = -99,
        noPermission = -55,

        timeOut = -2,
        unknown = -1,
        success = 0,
        bleBusy = 3
    }
}
