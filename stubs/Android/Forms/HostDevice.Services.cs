// Stand-in for the Android system around the app (part of the Android host stand-in): notifications and
// push messages, runtime permissions, Bluetooth, home-screen widgets, the camera and downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Appwidget;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Widget;
using Firebase.Messaging;

namespace Xamarin.Forms.Platform.Android
{
    public static partial class HostDevice
    {
        private static readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();
        private static readonly List<int> shadeOrder = new List<int>();
        private static readonly List<PermissionRequest> permissionRequests = new List<PermissionRequest>();
        private static readonly HashSet<string> granted = new HashSet<string>
        {
            // Install-time permissions; the rest are asked for at run time.
            "android.permission.BLUETOOTH", "android.permission.BLUETOOTH_ADMIN", "android.permission.INTERNET", "android.permission.VIBRATE",
        };
        private static readonly HashSet<string> deniedOnce = new HashSet<string>();
        private static readonly SortedDictionary<int, Widget> widgets = new SortedDictionary<int, Widget>();
        private static readonly List<ImageReader> imageReaders = new List<ImageReader>();
        private static readonly List<DownloadManager.Request> downloads = new List<DownloadManager.Request>();
        private static readonly HttpClient http = new HttpClient();
        private static readonly NotificationManager notificationManager = new NotificationManager();
        private static readonly Vibrator vibrator = new Vibrator();
        private static readonly BluetoothManager bluetoothManager = new BluetoothManager();
        private static readonly DownloadManager downloadManager = new DownloadManager();
        private static readonly CameraManager cameraManager = new CameraManager();
        private static int nextWidgetId = 1;

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.NotificationService: return notificationManager;
                case Context.VibratorService: return vibrator;
                case Context.BluetoothService: return bluetoothManager;
                case Context.DownloadService: return downloadManager;
                case Context.CameraService: return cameraManager;
                default: return null;
            }
        }

        // Notifications and push messages

        /// <summary>Whether the user lets the app post notifications.</summary>
        public static bool NotificationsEnabled { get; set; } = true;

        /// <summary>The notifications posted and not yet dismissed, by id.</summary>
        public static IReadOnlyDictionary<int, Notification> Notifications
        {
            get
            {
                lock (gate)
                    return new Dictionary<int, Notification>(notifications);
            }
        }

        /// <summary>The notifications as the shade lists them, newest first: a group's summary shows only
        /// while no other notification of its group does.</summary>
        public static IReadOnlyList<KeyValuePair<int, Notification>> Shade
        {
            get
            {
                lock (gate)
                    return shadeOrder.Select(id => new KeyValuePair<int, Notification>(id, notifications[id]))
                        .Where(n => !n.Value.GroupSummary || !notifications.Values.Any(o => !o.GroupSummary && o.Group == n.Value.Group))
                        .ToList();
            }
        }

        /// <summary>The push token the app was given when it registered, or null.</summary>
        public static string PushToken { get; private set; }

        /// <summary>The user taps a notification: it opens what it names (and goes away if auto-cancel).</summary>
        public static void TapNotification(int id)
        {
            Notification notification;
            lock (gate)
            {
                if (!notifications.TryGetValue(id, out notification))
                    return;
                if (notification.AutoCancel)
                {
                    notifications.Remove(id);
                    shadeOrder.Remove(id);
                }
            }
            Run(() => notification.ContentIntent?.Send());
        }

        /// <summary>A push message arrives: the app's messaging service handles it (on this thread, as a worker).</summary>
        public static void ReceivePushMessage(IDictionary<string, string> data) =>
            MessagingService()?.OnMessageReceived(new RemoteMessage(data));

        internal static void PostNotification(int id, Notification notification)
        {
            if (!NotificationsEnabled)
                return;
            lock (gate)
            {
                notifications[id] = notification;
                shadeOrder.Remove(id);
                shadeOrder.Insert(0, id);
            }
        }

        internal static void IssuePushToken()
        {
            PushToken = "push-" + Guid.NewGuid().ToString("N");
            MessagingService()?.OnNewToken(PushToken);
        }

        private static FirebaseMessagingService MessagingService()
        {
            var type = AppTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t));
            if (type == null)
                return null;
            var service = (FirebaseMessagingService)Activator.CreateInstance(type);
            service.OnCreate();
            return service;
        }

        // Runtime permissions

        /// <summary>How the user answers a permission request: grant (the default) or deny.</summary>
        public static bool GrantPermissionRequests { get; set; } = true;

        /// <summary>Every permission request the app made, in order.</summary>
        public static IReadOnlyList<PermissionRequest> PermissionRequests
        {
            get
            {
                lock (gate)
                    return permissionRequests.ToArray();
            }
        }

        /// <summary>Grants or revokes a permission, as the user can in the settings.</summary>
        public static void SetPermission(string permission, bool isGranted)
        {
            lock (gate)
            {
                if (isGranted)
                    granted.Add(permission);
                else
                    granted.Remove(permission);
                Save();
            }
        }

        internal static bool IsGranted(string permission)
        {
            lock (gate)
                return granted.Contains(permission);
        }

        /// <summary>After the user has denied a permission once, Android asks the app to explain it.</summary>
        internal static bool ShouldShowRationale(string permission)
        {
            lock (gate)
                return deniedOnce.Contains(permission) && !granted.Contains(permission);
        }

        /// <summary>The user answers at once (GrantPermissionRequests); the activity is told on the UI thread.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Permission[] results;
            lock (gate)
            {
                permissionRequests.Add(new PermissionRequest(activity, requestCode, permissions));
                foreach (var permission in permissions)
                {
                    if (GrantPermissionRequests)
                        granted.Add(permission);
                    else if (!granted.Contains(permission))
                        deniedOnce.Add(permission);
                }
                results = permissions.Select(p => granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
                Save();
            }
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        // Bluetooth

        public static bool BluetoothEnabled { get; private set; } = true;

        /// <summary>Turns Bluetooth on or off; the app's receivers get the state change.</summary>
        public static void SetBluetoothEnabled(bool enabled)
        {
            if (BluetoothEnabled == enabled)
                return;
            BluetoothEnabled = enabled;
            SendBroadcast(new Intent(BluetoothAdapter.ActionStateChanged).PutExtra(BluetoothAdapter.ExtraState, (int)(enabled ? State.On : State.Off)));
        }

        // Home-screen widgets

        /// <summary>The widgets on the home screen and what each shows (null before its first update).</summary>
        public static IReadOnlyDictionary<int, RemoteViews> Widgets
        {
            get
            {
                lock (gate)
                    return widgets.ToDictionary(w => w.Key, w => w.Value.Views);
            }
        }

        /// <summary>The user puts a widget of the provider on the home screen; returns its id. The provider
        /// is enabled (first of its kind) and asked to update it. A configure activity is the caller's to start.</summary>
        public static int AddWidget(Type providerType)
        {
            int id;
            bool first;
            lock (gate)
            {
                first = widgets.Values.All(w => w.Provider != providerType);
                id = nextWidgetId++;
                widgets[id] = new Widget(providerType);
                Save();
            }
            if (first)
                Deliver(new Intent(AppWidgetManager.ActionAppwidgetEnabled).SetClass(null, providerType));
            Deliver(new Intent(AppWidgetManager.ActionAppwidgetUpdate).SetClass(null, providerType).PutExtra(AppWidgetManager.ExtraAppwidgetIds, new[] { id }));
            return id;
        }

        /// <summary>The user removes a widget; the last of its kind disables the provider.</summary>
        public static void RemoveWidget(int id)
        {
            Type provider;
            bool last;
            lock (gate)
            {
                if (!widgets.TryGetValue(id, out var widget))
                    return;
                widgets.Remove(id);
                provider = widget.Provider;
                last = widgets.Values.All(w => w.Provider != provider);
                Save();
            }
            Deliver(new Intent(AppWidgetManager.ActionAppwidgetDeleted).SetClass(null, provider).PutExtra(AppWidgetManager.ExtraAppwidgetId, id));
            if (last)
                Deliver(new Intent(AppWidgetManager.ActionAppwidgetDisabled).SetClass(null, provider));
        }

        /// <summary>The rows a widget's collection view shows, from the app's RemoteViewsService.</summary>
        public static IReadOnlyList<RemoteViews> GetWidgetRows(int widgetId, int listViewId) => Run(() =>
        {
            var factory = Factory(widgetId, listViewId);
            return factory == null ? new RemoteViews[0] : Enumerable.Range(0, factory.Count).Select(factory.GetViewAt).ToArray();
        });

        /// <summary>The user taps a view of a widget that has a click intent.</summary>
        public static void TapWidget(int widgetId, int viewId)
        {
            PendingIntent click = null;
            lock (gate)
            {
                if (widgets.TryGetValue(widgetId, out var widget) && widget.Views != null)
                    widget.Views.ClickIntents.TryGetValue(viewId, out click);
            }
            Run(() => click?.Send());
        }

        /// <summary>The user taps a row of a widget's collection view: the row's fill-in intent goes out
        /// through the collection's pending intent template.</summary>
        public static void TapWidgetRow(int widgetId, int listViewId, int position)
        {
            var row = GetWidgetRows(widgetId, listViewId)[position];
            PendingIntent template = null;
            lock (gate)
                widgets[widgetId].Views?.PendingIntentTemplates.TryGetValue(listViewId, out template);
            Run(() => template?.Send(row.FillInIntents.Values.FirstOrDefault()));
        }

        internal static int[] GetWidgetIds(string providerClassName)
        {
            lock (gate)
                return widgets.Where(w => Java.Lang.Class.FromType(w.Value.Provider).Name == providerClassName).Select(w => w.Key).ToArray();
        }

        internal static void UpdateWidget(int widgetId, RemoteViews views)
        {
            lock (gate)
            {
                if (widgets.TryGetValue(widgetId, out var widget))
                    widget.Views = views;
            }
        }

        internal static void NotifyWidgetDataChanged(int widgetId, int viewId)
        {
            List<RemoteViewsService.IRemoteViewsFactory> changed;
            lock (gate)
            {
                if (!widgets.TryGetValue(widgetId, out var widget))
                    return;
                changed = widget.Factories.Where(f => f.Key.StartsWith(viewId + "|", StringComparison.Ordinal)).Select(f => f.Value).ToList();
            }
            foreach (var factory in changed)
                factory.OnDataSetChanged();
        }

        /// <summary>The factory serving a widget's collection view (made on first use, as the launcher binds it).</summary>
        private static RemoteViewsService.IRemoteViewsFactory Factory(int widgetId, int listViewId)
        {
            Widget widget;
            Intent adapter = null;
            lock (gate)
            {
                if (!widgets.TryGetValue(widgetId, out widget) || widget.Views == null || !widget.Views.RemoteAdapters.TryGetValue(listViewId, out adapter))
                    return null;
            }
            var key = listViewId + "|" + adapter.ToUri(IntentUriType.Scheme);
            lock (gate)
            {
                if (widget.Factories.TryGetValue(key, out var known))
                    return known;
            }
            var service = (RemoteViewsService)Activator.CreateInstance(adapter.ComponentType);
            service.OnCreate();
            var factory = service.OnGetViewFactory(adapter);
            factory.OnCreate();
            lock (gate)
                widget.Factories[key] = factory;
            return factory;
        }

        // What the phone keeps across starts, in its storage folder: the permissions granted or denied once
        // and the widgets placed (id and provider type).
        private static string KeptFile
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("EVMEZA_DEVICE_DIR");
                return string.IsNullOrWhiteSpace(folder) ? null : Path.Combine(folder, "android-system.txt");
            }
        }

        private static void Save()
        {
            var file = KeptFile;
            if (file != null)
                File.WriteAllLines(file, granted.Select(p => "granted " + p).Concat(deniedOnce.Select(p => "denied " + p))
                    .Concat(widgets.Select(w => $"widget {w.Key} {w.Value.Provider.AssemblyQualifiedName}")));
        }

        /// <summary>Reads back what the phone kept when it starts; returns the restored widgets' ids by provider.</summary>
        private static IEnumerable<IGrouping<Type, int>> Restore()
        {
            var file = KeptFile;
            lock (gate)
            {
                foreach (var line in file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                {
                    var parts = line.Split(new[] { ' ' }, 3);
                    if (parts[0] == "granted")
                        granted.Add(parts[1]);
                    else if (parts[0] == "denied")
                        deniedOnce.Add(parts[1]);
                    else if (parts[0] == "widget" && Type.GetType(parts[2]) is Type provider)
                    {
                        var id = int.Parse(parts[1]);
                        widgets[id] = new Widget(provider);
                        nextWidgetId = Math.Max(nextWidgetId, id + 1);
                    }
                }
                return widgets.ToLookup(w => w.Value.Provider, w => w.Key);
            }
        }

        private sealed class Widget
        {
            public Widget(Type provider)
            {
                Provider = provider;
            }

            public Dictionary<string, RemoteViewsService.IRemoteViewsFactory> Factories { get; } = new Dictionary<string, RemoteViewsService.IRemoteViewsFactory>();

            public Type Provider { get; }

            public RemoteViews Views { get; set; }
        }

        // Camera

        /// <summary>The user holds a QR code up to the camera: every open image reader gets a frame of it.</summary>
        public static void ShowToCamera(string qrText)
        {
            List<ImageReader> readers;
            lock (gate)
                readers = imageReaders.ToList();
            foreach (var reader in readers)
                reader.Deliver(qrText);
        }

        internal static void AddImageReader(ImageReader reader)
        {
            lock (gate)
                imageReaders.Add(reader);
        }

        internal static void RemoveImageReader(ImageReader reader)
        {
            lock (gate)
                imageReaders.Remove(reader);
        }

        // Downloads

        /// <summary>Every download the app queued, in order.</summary>
        public static IReadOnlyList<DownloadManager.Request> Downloads
        {
            get
            {
                lock (gate)
                    return downloads.ToArray();
            }
        }

        /// <summary>Queues the download and fetches it in the background into its destination.</summary>
        internal static long AddDownload(DownloadManager.Request request)
        {
            long id;
            lock (gate)
            {
                downloads.Add(request);
                id = downloads.Count;
            }
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await http.GetByteArrayAsync(request.Uri.ToString()).ConfigureAwait(false);
                    if (request.DestinationPath == null)
                        return;
                    Directory.CreateDirectory(Path.GetDirectoryName(request.DestinationPath));
                    File.WriteAllBytes(request.DestinationPath, bytes);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Download of {request.Uri} failed: {e.Message}");
                }
            });
            return id;
        }
    }

    /// <summary>A permission request the app made.</summary>
    public sealed class PermissionRequest
    {
        internal PermissionRequest(Activity activity, int requestCode, IReadOnlyList<string> permissions)
        {
            Activity = activity;
            RequestCode = requestCode;
            Permissions = permissions;
        }

        public Activity Activity { get; }

        public IReadOnlyList<string> Permissions { get; }

        public int RequestCode { get; }
    }
}
