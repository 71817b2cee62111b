// Stand-in for the Xamarin.Essentials package: PhoneDialer. The number goes to the device as "dial <number>".
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceRequests.Report("dial " + number);
        }
    }
}
