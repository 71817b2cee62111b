/*
 * Device type codes. ble2 equals 21; GlobalSiTek is another name for it.
 */
using System;

namespace EvmeZa.Object
{
    public enum TTDeviceType
    {
        ble2 = 21, //only test device are easy to swap device type
        GlobalSiTek = ble2
    }
}
