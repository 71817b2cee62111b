// Stand-in for the Xamarin.Essentials package: Launcher. The link goes to the device as "open <uri>".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            DeviceRequests.Report("open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            return OpenAsync(uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString);
        }
    }
}
