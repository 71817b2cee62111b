/*
 * Reasons the unlock widget can fail. none is -1 and UserLoggedOut is 1, the following entries
 * take 2 to 8 implicitly, and ExceptionCaught is 99. The Android head's names stand for the same
 * values, except NoSeasonpass (9).
 */
using System;

namespace EvmeZa.Object
{
    public enum UnlockWidgetErrorStatus
    {
        none = -1,
        UserLoggedOut = 1,
        FailedRetrieveData,
        WidgetNotSetup,
        SeasonPassInactive,
        EnteredOtherParkingLot,
        BluetoothDisabled,
        GateDataEmpty,
        BluetoothNoPermission,

        ExceptionCaught = 99,

        // the Android head's names
        Success = none,
        UserNotLogin = UserLoggedOut,
        NoNetwork = FailedRetrieveData,
        NoSeasonpass = 9,
        WrongParkingLot = EnteredOtherParkingLot,
        NoGate = GateDataEmpty,
        NoBLEPermission = BluetoothNoPermission,
        Unknown = ExceptionCaught
    }
}
