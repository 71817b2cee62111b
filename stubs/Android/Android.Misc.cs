// Stand-in for the smaller Mono.Android namespaces (the Android host, not available here): home-screen
// widgets, Bluetooth state, URIs, settings, cursors, logging and sizes. State lives in the host device.
using System;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Android.Appwidget
{
    /// <summary>Turns the widget broadcasts into calls, as Android's does.</summary>
    public class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>
        /// Only the update, deleted, enabled and disabled broadcasts are handled; Android's
        /// provider also dispatches options-changed and restored broadcasts, which are ignored
        /// here.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
                    if (ids != null && ids.Length > 0)
                        OnUpdate(context, AppWidgetManager.GetInstance(context), ids);
                    break;
                case AppWidgetManager.ActionAppwidgetDeleted:
                    var id = intent.GetIntExtra(AppWidgetManager.ExtraAppwidgetId, 0);
                    if (id != 0)
                        OnDeleted(context, new[] { id });
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled:
                    OnEnabled(context);
                    break;
                case AppWidgetManager.ActionAppwidgetDisabled:
                    OnDisabled(context);
                    break;
            }
        }

        public virtual void OnDeleted(Context context, int[] appWidgetIds)
        {
        }

        public virtual void OnDisabled(Context context)
        {
        }

        public virtual void OnEnabled(Context context)
        {
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }
    }

    public sealed class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
        public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ExtraAppwidgetId = "appWidgetId";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        private static readonly AppWidgetManager instance = new AppWidgetManager();

        /// <summary>
        /// The context is ignored and one shared manager is returned; Android gets the manager from
        /// the context.
        /// </summary>
        public static AppWidgetManager GetInstance(Context context) => instance;

        public int[] GetAppWidgetIds(ComponentName provider) => HostDevice.GetWidgetIds(provider.ClassName);

        public void NotifyAppWidgetViewDataChanged(int appWidgetId, int viewId) => HostDevice.NotifyWidgetDataChanged(appWidgetId, viewId);

        public void UpdateAppWidget(int appWidgetId, RemoteViews views) => HostDevice.UpdateWidget(appWidgetId, views);
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => HostDevice.BluetoothEnabled;

        /// <summary>
        /// The switch is set at once and true is always returned; Android's call only starts
        /// turning the adapter on and can return false.
        /// </summary>
        public bool Enable()
        {
            HostDevice.SetBluetoothEnabled(true);
            return true;
        }
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13,
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        /// <summary>The path of a hierarchical URI (after the authority, before query or fragment); null for an opaque one.</summary>
        public string Path
        {
            get
            {
                var rest = Scheme == null ? text : text.Substring(Scheme.Length + 1);
                if (Scheme != null && !rest.StartsWith("/", StringComparison.Ordinal))
                    return null;
                if (rest.StartsWith("//", StringComparison.Ordinal))
                {
                    var pathStart = rest.IndexOfAny(new[] { '/', '?', '#' }, 2);
                    rest = pathStart < 0 ? "" : rest.Substring(pathStart);
                }
                var end = rest.IndexOfAny(new[] { '?', '#' });
                // The path keeps its percent escapes, unlike Android's Uri.getPath, which decodes
                // them.
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public string Scheme
        {
            get
            {
                var colon = text.IndexOf(':');
                return colon > 0 && text.IndexOfAny(new[] { '/', '?', '#' }, 0, colon) < 0 ? text.Substring(0, colon) : null;
            }
        }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Any name other than the Android id gives null here; Android reads the stored
            /// setting.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? HostDevice.AndroidId : null;
        }
    }

    public static class IOpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }

    public static class DocumentsContract
    {
    }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        bool MoveToFirst();
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// The message goes to standard error and 0 is returned; Android's Log.e returns the number
        /// of bytes written.
        /// </summary>
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine($"E/{tag}: {msg}");
            return 0;
        }
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Height { get; }

        public int Width { get; }
    }

    /// <summary>The screen: 1080 x 2340 pixels at density 3 (360 x 780 dp).</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// On Android a new DisplayMetrics holds zeros until a display fills it; here it starts at
        /// these values.
        /// </summary>
        public float Density { get; set; } = 3;

        public int HeightPixels { get; set; } = 2340;

        public int WidthPixels { get; set; } = 1080;
    }

    public class AndroidException : Java.Lang.Exception
    {
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
    }
}

namespace Android.Locations
{
    /// <summary>The phone's location switch, which the device sets (on by default).</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal static readonly LocationManager Instance = new LocationManager();

        public static bool Enabled { get; set; } = true;

        /// <summary>
        /// The provider name is ignored, so every provider reports the same switch; Android reports
        /// each provider on its own.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Enabled;
    }
}
