/// <summary>
/// Permission kinds and their possible states, both numbered implicitly from 0, used by the
/// ISystemInfo permission calls. The names after the first list stand for the same values.
/// </summary>
public enum AppPermission
{
    Storage,
    Camera,
    Bluetooth,
    Location,
    Contact,

    // names the Android head uses
    BlueTooth = Bluetooth,
    BLE = Bluetooth,
    Contacts = Contact
}

public enum sPermissionStatus
{
    Allowed,
    Denied,
    Limited,
    Restricted,
    NotDetermined,
    NeverAskAgain,
    Requested,

    // other names of the same states: Granted in the shared code, the rest in the Android head
    Granted = Allowed,
    Authorized = Allowed,
    Notdetermined = NotDetermined,
    Permanentlydenied = NeverAskAgain
}
