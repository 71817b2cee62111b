// Stand-in for Mono.Android's Android.Content (the Android host, not available here): contexts,
// intents (delivered by the host device), the content resolver over local files, receivers,
// package and resource information.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string CameraService = "camera";
        public const string DownloadService = "download";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual string PackageName => HostDevice.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Resources Resources => Resources.Instance;

        public virtual Permission CheckSelfPermission(string permission) =>
            HostDevice.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>The app's folder on the shared storage (created on first use), as Android gives it.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(HostDevice.StorageRoot, "Android", "data", PackageName, "files", (type ?? "").Trim('/'));
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case "layout_inflater":
                    return new Android.Views.LayoutInflater(this);
                case InputMethodService:
                    return Android.Views.InputMethods.InputMethodManager.Instance;
                case LocationService:
                    return Android.Locations.LocationManager.Instance;
                default:
                    return HostDevice.GetSystemService(name);
            }
        }

        public virtual void SendBroadcast(Intent intent) => HostDevice.SendBroadcast(intent);

        public virtual void StartActivity(Intent intent) => HostDevice.StartActivity(this, intent, -1);
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        internal Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            ComponentType = other.ComponentType;
            if (other.Extras != null)
                PutExtras(other.Extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public Bundle Extras { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The MIME type set with SetType or SetDataAndType.</summary>
        public string Type { get; private set; }

        /// <summary>The component class the intent names (explicit intent), or null.</summary>
        internal Type ComponentType { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.Put("android.intent.extra.INTENT", target);
            chooser.Put("android.intent.extra.TITLE", title);
            return chooser;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public int[] GetIntArrayExtra(string name) => Extras?.Get(name) as int[];

        public int GetIntExtra(string name, int defaultValue) => Extras?.Get(name) is int value ? value : defaultValue;

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, int[] value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            foreach (var key in extras.KeySet())
                Put(key, extras.Get(key));
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public System.Collections.Generic.List<string> Categories { get; } = new System.Collections.Generic.List<string>();

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        /// <summary>The intent written as an "intent:" URI, so two intents with different extras differ.</summary>
        public string ToUri(IntentUriType flags)
        {
            var text = new StringBuilder("intent:");
            if (Data != null)
                text.Append(Data);
            text.Append("#Intent;");
            if (Action != null)
                text.Append("action=").Append(Action).Append(';');
            if (ComponentType != null)
                text.Append("component=").Append(Java.Lang.Class.FromType(ComponentType).Name).Append(';');
            foreach (var key in Extras?.KeySet() ?? Enumerable.Empty<string>())
            {
                var value = Extras.Get(key);
                text.Append(key).Append('=').Append(value is int[] array ? string.Join(",", array) : value).Append(';');
            }
            return text.Append("end").ToString();
        }

        /// <summary>
        /// Android's Intent.ToString gives a short description, not the URI text given here.
        /// </summary>
        public override string ToString() => ToUri(IntentUriType.Scheme);

        private Intent Put(string name, object value)
        {
            (Extras ?? (Extras = new Bundle())).Put(name, value);
            return this;
        }
    }

    public enum IntentUriType
    {
        None = 0,
        Scheme = 1,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ReorderToFront = 0x20000,
        NewDocument = 0x80000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string ClassName { get; }

        public string PackageName { get; }
    }

    /// <summary>Opens file and content URIs; a content URI made by FileProvider names a local file by its path.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        /// <summary>
        /// Only the URI's path is used, read as a local file path, and its scheme and authority are
        /// ignored, whereas Android opens the URI through its provider.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);

        /// <summary>One row with the file's display name and size, or null when the file isn't there.</summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = new FileInfo(uri.Path ?? "");
            return file.Exists ? new FileCursor(file) : null;
        }

        private sealed class FileCursor : Java.Lang.Object, ICursor
        {
            private static readonly string[] Columns = { Android.Provider.IOpenableColumns.DisplayName, Android.Provider.IOpenableColumns.Size };
            private readonly string[] row;

            public FileCursor(FileInfo file)
            {
                row = new[] { file.Name, file.Length.ToString() };
            }

            public int GetColumnIndex(string columnName) => Array.IndexOf(Columns, columnName);

            public string GetString(int columnIndex) => row[columnIndex];

            /// <summary>
            /// The cursor holds exactly one row, so this is always true.
            /// </summary>
            public bool MoveToFirst() => true;
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute, IComponentName
    {
        public bool Exported { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public sealed class ClipData : Java.Lang.Object
    {
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// Any package name gives an info with the host's version, and the flags are ignored,
        /// whereas Android throws NameNotFoundException for a package that isn't installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo(packageName, HostDevice.VersionCode, HostDevice.VersionName);
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 0x1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, int versionCode, string versionName)
        {
            PackageName = packageName;
            VersionCode = versionCode;
            VersionName = versionName;
        }

        public string PackageName { get; }

        public int VersionCode { get; }

        public string VersionName { get; }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public class ColorStateList : Java.Lang.Object
    {
    }
}
