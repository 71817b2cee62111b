/// <summary>
/// Permission kinds and their possible states, both numbered implicitly from 0, used by the
/// ISystemInfo permission calls.
/// </summary>
public enum AppPermission
{
    Storage,
    Camera,
    Bluetooth,
    Location,
    Contact
}

public enum sPermissionStatus
{
    Allowed,
    Denied,
    Limited,
    Restricted,
    NotDetermined,
    NeverAskAgain,
    Requested
}
