// Stand-in for the Xamarin.Essentials package: the phone's storage. Everything the device keeps lives in
// one folder, named by the environment variable EVMEZA_DEVICE_DIR, or "evmeza-device" under the temp folder.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    static class DeviceFolder
    {
        public const string Variable = "EVMEZA_DEVICE_DIR";

        // Read on every call, so a host that switches the variable switches the device.
        public static string Path
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(Variable);
                if (string.IsNullOrWhiteSpace(dir))
                    dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "evmeza-device");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string File(string name) => System.IO.Path.Combine(Path, name);
    }
}
