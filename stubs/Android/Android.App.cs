// Stand-in for Mono.Android's Android.App (the Android host, not available here): the application
// context, activities and services with their lifecycle (driven by the host device), dialogs the
// device sees and answers, notifications, pending intents, downloads, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static readonly Lazy<Application> context = new Lazy<Application>(() => new Application());

        public static Context Context => context.Value;
    }

    /// <summary>An activity. The host device creates it and calls its lifecycle methods on the UI thread.</summary>
    public class Activity : ContextWrapper
    {
        private Window window;

        /// <summary>
        /// This is always null in this stub, while Android gives the view that has focus, or null
        /// when none does.
        /// </summary>
        public View CurrentFocus => null;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public bool IsTaskRoot => HostDevice.IsTaskRoot(this);

        public Window Window => window ?? (window = new Window(this));

        public IWindowManager WindowManager => Android.Views.WindowManager.Instance;

        /// <summary>The activity that started this one for a result, with its request code.</summary>
        internal Activity Caller { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        internal bool IsResumed { get; set; }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void Finish() => HostDevice.Finish(this);

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void RequestPermissions(string[] permissions, int requestCode) => HostDevice.RequestPermissions(this, permissions, requestCode);

        public void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public bool ShouldShowRequestPermissionRationale(string permission) => HostDevice.ShouldShowRationale(permission);

        public void StartActivityForResult(Intent intent, int requestCode) => HostDevice.StartActivity(this, intent, requestCode);

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnStop()
        {
        }
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    /// <summary>A native dialog. While showing it is in HostDevice.Dialogs, where the device reads and answers it.</summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public event EventHandler CancelEvent;

        public event EventHandler DismissEvent;

        public event EventHandler ShowEvent;

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        /// <summary>What the back key does: fires CancelEvent and closes the dialog.</summary>
        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            HostDevice.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            HostDevice.AddDialog(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A dialog with a title, a message and up to three buttons. A button runs its handler
    /// and closes the dialog, unless Click handlers were put on the button itself (they replace that).</summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public string Title { get; private set; }

        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var button) ? button : null;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);

        public void SetMessage(string message) => Message = message;

        public void SetTitle(string title) => Title = title;

        internal void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.DefaultClick = () =>
            {
                handler?.Invoke(this, new DialogClickEventArgs((int)which));
                Dismiss();
            };
            buttons[(int)which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// Hands back the same dialog on every call, so a second Create returns the first one;
            /// Android's Builder makes a new AlertDialog each time.
            /// </summary>
            public AlertDialog Create() => dialog;

            public Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }
        }
    }

    /// <summary>The device picks a day with DatePicker.UpdateDate and then presses the positive button.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton(DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.DateTime)));
            SetButton(DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
        }

        public DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }

    /// <summary>The device turns the clock with UpdateTime and then presses the positive button.</summary>
    public class TimePickerDialog : AlertDialog
    {
        private readonly TimePicker timePicker;

        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            timePicker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            // is24HourView is ignored in this stub, while on Android it chooses between a 12-hour
            // and a 24-hour clock.
            SetButton(DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(timePicker.Hour, timePicker.Minute)));
            SetButton(DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
        }

        public virtual void OnTimeChanged(TimePicker view, int hourOfDay, int minute)
        {
            view.Hour = hourOfDay;
            view.Minute = minute;
        }

        public void UpdateTime(int hourOfDay, int minuteOfHour) => OnTimeChanged(timePicker, hourOfDay, minuteOfHour);

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }

    /// <summary>A notification as posted; the device reads it from HostDevice.Notifications.</summary>
    public class Notification : Java.Lang.Object
    {
        private Notification()
        {
        }

        public bool AutoCancel { get; private set; }

        public string BigText { get; private set; }

        public string ChannelId { get; private set; }

        public int Color { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public string Group { get; private set; }

        public bool GroupSummary { get; private set; }

        public Bitmap LargeIcon { get; private set; }

        public int SmallIcon { get; private set; }

        public string Text { get; private set; }

        public string Title { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Notification Build() => notification;

            public Builder SetAutoCancel(bool autoCancel) => Set(() => notification.AutoCancel = autoCancel);

            public Builder SetColor(int argb) => Set(() => notification.Color = argb);

            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);

            public Builder SetContentText(string text) => Set(() => notification.Text = text);

            public Builder SetContentTitle(string title) => Set(() => notification.Title = title);

            public Builder SetGroup(string groupKey) => Set(() => notification.Group = groupKey);

            public Builder SetGroupSummary(bool isGroupSummary) => Set(() => notification.GroupSummary = isGroupSummary);

            public Builder SetLargeIcon(Bitmap icon) => Set(() => notification.LargeIcon = icon);

            public Builder SetSmallIcon(int icon) => Set(() => notification.SmallIcon = icon);

            /// <summary>
            /// Keeps only a BigTextStyle's text and drops any other style, such as InboxStyle,
            /// which Android would apply to the notification's expanded view.
            /// </summary>
            public Builder SetStyle(Style style) => Set(() => notification.BigText = (style as BigTextStyle)?.Text);

            private Builder Set(Action set)
            {
                set();
                return this;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class InboxStyle : Style
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public NotificationImportance Importance { get; }

        public string Name { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public bool AreNotificationsEnabled() => HostDevice.NotificationsEnabled;

        /// <summary>
        /// Does nothing in this stub. Android registers the channel, and from Android 8 a
        /// notification posted to a channel that was never created is not shown.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification) => HostDevice.PostNotification(id, notification);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
        Mutable = 0x2000000,
    }

    /// <summary>An intent to be sent later on the app's behalf: it starts an activity or is broadcast.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Intent intent;
        private readonly bool broadcast;
        private readonly PendingIntentFlags flags;

        private PendingIntent(Intent intent, bool broadcast, PendingIntentFlags flags)
        {
            this.intent = new Intent(intent);
            this.broadcast = broadcast;
            this.flags = flags;
        }

        /// <summary>
        /// requestCode and the flags other than Immutable play no part here: each call gives a new
        /// pending intent over a copy of the intent. Android instead hands back an existing one
        /// matched by request code and intent, and UpdateCurrent replaces its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, false, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, true, flags);

        public void Send() => Send(null);

        /// <summary>Sends it; a fill-in intent (a widget row's) adds its extras, and its action and data
        /// where this has none, unless the pending intent is immutable.</summary>
        public void Send(Intent fillInIntent)
        {
            var sent = new Intent(intent);
            if (fillInIntent != null && (flags & PendingIntentFlags.Immutable) == 0)
            {
                if (sent.Action == null)
                    sent.SetAction(fillInIntent.Action);
                if (sent.Data == null && fillInIntent.Data != null)
                    sent.SetData(fillInIntent.Data);
                if (fillInIntent.Extras != null)
                    sent.PutExtras(fillInIntent.Extras);
            }
            if (broadcast)
                HostDevice.SendBroadcast(sent);
            else
                HostDevice.StartActivity(null, sent, -1);
        }
    }

    /// <summary>Downloads for real: the file lands in the public folder named by the request.</summary>
    public class DownloadManager : Java.Lang.Object
    {
        public long Enqueue(Request request) => HostDevice.AddDownload(request);

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public string Description { get; private set; }

            public string DestinationPath { get; private set; }

            public string MimeType { get; private set; }

            public string Title { get; private set; }

            public Android.Net.Uri Uri { get; }

            /// <summary>
            /// This is ignored in this stub, while Android downloads only over the network types
            /// allowed.
            /// </summary>
            public Request SetAllowedNetworkTypes(DownloadNetwork flags) => this;

            public Request SetDescription(string description) => Set(() => Description = description);

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath) =>
                Set(() => DestinationPath = System.IO.Path.Combine(HostDevice.StorageRoot, dirType, subPath));

            public Request SetMimeType(string mimeType) => Set(() => MimeType = mimeType);

            /// <summary>
            /// This is ignored in this stub, while Android uses it to decide whether the download
            /// shows a notification.
            /// </summary>
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;

            public Request SetTitle(string title) => Set(() => Title = title);

            private Request Set(Action set)
            {
                set();
                return this;
            }
        }
    }

    public enum DownloadVisibility
    {
        Visible = 0,
        VisibleNotifyCompleted = 1,
    }

    [Flags]
    public enum DownloadNetwork
    {
        Mobile = 0x1,
        Wifi = 0x2,
    }

    /// <summary>A component attribute that gives the component its Java class name.</summary>
    internal interface IComponentName
    {
        string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute, IComponentName
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public bool Exported { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public bool MainLauncher { get; set; }

        public string Name { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute, IComponentName
    {
        public bool Exported { get; set; }

        public string Name { get; set; }

        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Resource { get; set; }
    }
}

namespace Android.App.Job
{
    /// <summary>
    /// Has no members in this stub, unlike Android's JobInfo, which JobInfo.Builder fills with a
    /// job's service and constraints.
    /// </summary>
    public sealed class JobInfo : Java.Lang.Object
    {
    }
}
