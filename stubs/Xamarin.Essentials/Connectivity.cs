// Stand-in for the Xamarin.Essentials package: Connectivity. The phone is online until the device
// switches the network with Connectivity.SetNetworkAccess.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        static volatile NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => access;

        // Device hook: the network the phone has from now on.
        public static void SetNetworkAccess(NetworkAccess networkAccess) => access = networkAccess;
    }
}
