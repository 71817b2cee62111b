/*
 * Device type codes. ble2 is the only member and equals 21.
 */
using System;

namespace EvmeZa.Object
{
    public enum TTDeviceType
    {
        ble2 = 21 //only test device are easy to swap device type
    }
}
