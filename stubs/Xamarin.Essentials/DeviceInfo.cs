// Stand-in for the Xamarin.Essentials package: DeviceInfo, DeviceDisplay and AppInfo of the stand-in
// phone: an Android 13 handset with a 1080 x 2400 screen at density 3 (360 x 800 dp).
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version { get; } = new Version(13, 0);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2400, 3);
    }

    public static class AppInfo
    {
        static volatile string packageName = "com.evmeza.droid";

        public static string PackageName => packageName;

        // Host hook: the Android host sets the package name of the app it runs.
        public static void SetPackageName(string name) => packageName = name;
    }
}
