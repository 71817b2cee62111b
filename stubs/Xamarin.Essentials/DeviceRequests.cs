// Stand-in for the Xamarin.Essentials package: what the app asks the phone to hand to another app
// (a link to open, a mail to write, a number to dial). Launcher, Email and PhoneDialer report each
// request here as one line of text; the device reads History or listens to Opened.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class DeviceRequests
    {
        static readonly List<string> history = new List<string>();

        // Raised on the calling thread after the request is added to History.
        public static event Action<string> Opened;

        public static IReadOnlyList<string> History
        {
            get
            {
                lock (history)
                    return history.ToArray();
            }
        }

        internal static void Report(string request)
        {
            lock (history)
                history.Add(request);
            Opened?.Invoke(request);
        }
    }
}
