/*
 * Maps each AppPermission value to the Android manifest permission strings that have to be
 * requested for it. For storage and Bluetooth the list is picked by the running API level.
 * GetAllPermission returns the full set in the same way. The arrays returned are the shared static
 * instances, not copies, so a caller that changes one changes it for every later caller.
 */
using Android;
using Android.Content;
using Android.OS;

namespace EvmeZa.Droid
{
    public static class DroidPermission
    {
        public static string[] PERMISSIONS_STORAGE = new string[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage };
        /// <summary>
        /// Empty, so on API 33 and later a storage request maps to no permissions at all.
        /// </summary>
        public static string[] PERMISSIONS_STORAGE_API33 = new string[] {  };
        public static string[] PERMISSIONS_CAMERA = new string[] { Manifest.Permission.Camera };
        public static string[] PERMISSIONS_CONTACT = new string[] { Manifest.Permission.ReadContacts};
        public static string[] PERMISSIONS_BLUETOOTH = new string[] { Manifest.Permission.Bluetooth, Manifest.Permission.BluetoothAdmin };
        /// <summary>
        /// Runtime Bluetooth permissions, used from API 31 in place of the legacy Bluetooth and
        /// BluetoothAdmin pair.
        /// </summary>
        public static string[] PERMISSIONS_BLUETOOTH_API31 = new string[] {  Manifest.Permission.BluetoothAdvertise, Manifest.Permission.BluetoothConnect , Manifest.Permission.BluetoothScan };
        public static string[] PERMISSIONS_LOCATION = new string[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation };
        public static string[] ALL_PERMISSIONS = new string[] {Manifest.Permission.PostNotifications, Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation, Manifest.Permission.Camera, Manifest.Permission.BluetoothConnect, Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothAdvertise, Manifest.Permission.WriteExternalStorage,Manifest.Permission.ReadExternalStorage, Manifest.Permission.ReadContacts };
        /// <summary>
        /// The same as ALL_PERMISSIONS without the two external storage entries, leaving 8
        /// permissions instead of 10.
        /// </summary>
        public static string[] ALL_PERMISSIONS_API33 = new string[] { Manifest.Permission.PostNotifications,  Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation, Manifest.Permission.Camera, Manifest.Permission.BluetoothConnect, Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothAdvertise,Manifest.Permission.ReadContacts };

        public static string[] GetManifestList(AppPermission type)
        {
            switch (type)
            {
                case AppPermission.Storage:
                    // Tiramisu is API 33.
                    if(Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                    {
                        return DroidPermission.PERMISSIONS_STORAGE_API33;
                    }
                    else
                    {
                        return DroidPermission.PERMISSIONS_STORAGE;
                    }
                case AppPermission.Camera:
                    return DroidPermission.PERMISSIONS_CAMERA;
                case AppPermission.BlueTooth:
                    // S is API 31. Before it, the legacy Bluetooth permissions are returned.
                    if(Build.VERSION.SdkInt >= BuildVersionCodes.S)
                    {
                        return DroidPermission.PERMISSIONS_BLUETOOTH_API31;
                    }
                    return DroidPermission.PERMISSIONS_BLUETOOTH;
                case AppPermission.Location:
                    return DroidPermission.PERMISSIONS_LOCATION;
                case AppPermission.Contacts:
                    return DroidPermission.PERMISSIONS_CONTACT;
                // Any other AppPermission value gets a fresh empty array, so callers never receive
                // null.
                default:
                    return new string[] { };
            }
        }

        public static string[] GetAllPermission()
        {
            // The Tiramisu (API 33) check matches the storage case above, so storage permissions
            // are dropped from the full list on the same versions.
            if(Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                return ALL_PERMISSIONS_API33;
            }
            return ALL_PERMISSIONS;
        }

    }
}
