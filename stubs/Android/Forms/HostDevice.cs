// Stand-in for the Android system around the app (part of the Android host stand-in): what the phone
// does and shows outside the app's own views. The device program (and tests) drive the app through
// it: launch, deliver intents, press back, and read and answer dialogs, alerts and other apps' screens.
// App code runs on the one UI thread; the public methods here that run app code wait for it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static partial class HostDevice
    {
        private static readonly object gate = new object();
        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly List<string> toasts = new List<string>();
        private static readonly List<PageDialog> pageDialogs = new List<PageDialog>();
        private static readonly List<OutsideIntent> outsideIntents = new List<OutsideIntent>();
        private static readonly List<Exception> crashes = new List<Exception>();
        private static string packageName;
        private static bool started;

        /// <summary>The app's package name; by default the launched assembly's name in lower case.</summary>
        public static string PackageName
        {
            get => packageName ?? "app";
            set => packageName = value;
        }

        /// <summary>The root of the shared storage (the phone's /sdcard).</summary>
        public static string StorageRoot { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-sdcard");

        public static string AndroidId { get; set; } = "5f3c8e21a9d04b67";

        public static int VersionCode { get; set; } = 1;

        public static string VersionName { get; set; } = "1.0";

        // The UI thread

        /// <summary>Queues work on the UI thread.</summary>
        public static void Post(Action action) => Looper.MainLooper.Post(action);

        /// <summary>A list row the user touches has its views rendered, as the list makes them for a shown row.</summary>
        public static void RenderRow(ViewCell cell) => Platform.AttachRow(cell);

        /// <summary>Runs work on the UI thread and waits for it; its exception is thrown here.</summary>
        public static void Run(Action action) => Run<object>(() =>
        {
            action();
            return null;
        });

        public static T Run<T>(Func<T> func)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return func();
            var result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Looper.MainLooper.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>Waits until the UI thread has had nothing to do for a moment; false on timeout.</summary>
        public static bool WaitForIdle(TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            var quiet = 0;
            while (clock.Elapsed < timeout)
            {
                quiet = Looper.MainLooper.IsIdle ? quiet + 1 : 0;
                if (quiet >= 3)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Exceptions that escaped work on the UI thread (on a phone each would crash the app).</summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (gate)
                    return crashes.ToArray();
            }
        }

        internal static void ReportCrash(Exception e)
        {
            lock (gate)
                crashes.Add(e);
            Console.Error.WriteLine("Unhandled exception in the app: " + e);
        }

        // Activities and intents

        /// <summary>The activities started and not finished, the one on top last.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (gate)
                    return activities.ToArray();
            }
        }

        /// <summary>The activity on top, or null when the app has no activity.</summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (gate)
                    return activities.LastOrDefault(a => !a.IsFinishing);
            }
        }

        /// <summary>Intents the app sent to other apps (viewer, browser, store, settings, file picker, share),
        /// in order; one started for a result is answered with Answer.</summary>
        public static IReadOnlyList<OutsideIntent> OutsideIntents
        {
            get
            {
                lock (gate)
                    return outsideIntents.ToArray();
            }
        }

        /// <summary>Starts the app as the launcher does: its MainLauncher activity.</summary>
        public static Activity Launch(Assembly appAssembly)
        {
            if (packageName == null)
                packageName = appAssembly.GetName().Name.ToLowerInvariant();
            var type = TypesOf(appAssembly).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + appAssembly.GetName().Name);
            var intent = new Intent("android.intent.action.MAIN").SetClass(null, type).AddFlags(ActivityFlags.NewTask);
            var kept = started ? Enumerable.Empty<IGrouping<Type, int>>() : Restore();
            started = true;
            var activity = Run(() => StartNow(null, intent, -1, type));
            // At the phone's start the launcher asks the providers to update the widgets it kept.
            foreach (var provider in kept)
                Deliver(new Intent(AppWidgetManager.ActionAppwidgetUpdate).SetClass(null, provider.Key).PutExtra(AppWidgetManager.ExtraAppwidgetIds, provider.ToArray()));
            return activity;
        }

        /// <summary>Delivers an intent from outside the app and waits: to the activity, service or receiver
        /// class it names, or else to the app's activity or receivers whose intent filter matches it.</summary>
        public static void Deliver(Intent intent)
        {
            var type = intent.ComponentType ?? ResolveActivity(intent);
            if (type != null && typeof(Activity).IsAssignableFrom(type))
                Run(() => StartNow(null, intent, -1, type));
            else if (type != null && typeof(Service).IsAssignableFrom(type))
                Run(() => ((Service)Activator.CreateInstance(type)).OnCreate());
            else
                Run(() => DeliverBroadcast(intent));
        }

        /// <summary>The back key: an open dialog or alert is cancelled, else the top activity gets it.</summary>
        public static void PressBack() => Run(() =>
        {
            var dialog = Dialogs.LastOrDefault();
            var pageDialog = PageDialogs.LastOrDefault();
            if (dialog != null)
                dialog.Cancel();
            else if (pageDialog != null)
                pageDialog.Cancel();
            else
                CurrentActivity?.OnBackPressed();
        });

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType ?? ResolveActivity(intent);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                lock (gate)
                    outsideIntents.Add(new OutsideIntent(intent, from as Activity, requestCode));
                return;
            }
            Post(() => StartNow(from as Activity, intent, requestCode, type));
        }

        internal static void SendBroadcast(Intent intent) => Post(() => DeliverBroadcast(intent));

        internal static bool IsTaskRoot(Activity activity)
        {
            lock (gate)
                return activities.FirstOrDefault() == activity;
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            Post(() =>
            {
                bool wasOnTop;
                lock (gate)
                    wasOnTop = activities.LastOrDefault() == activity;
                if (activity.IsResumed)
                {
                    activity.IsResumed = false;
                    activity.OnPause();
                }
                lock (gate)
                    activities.Remove(activity);
                if (activity.Caller != null && activity.RequestCode >= 0)
                    activity.Caller.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                var next = CurrentActivity;
                if (wasOnTop && next != null && !next.IsResumed)
                {
                    next.OnRestart();
                    next.OnStart();
                    next.IsResumed = true;
                    next.OnResume();
                }
                activity.OnStop();
                activity.OnDestroy();
            });
        }

        internal static void Quit()
        {
            foreach (var activity in Activities)
                activity.Finish();
        }

        /// <summary>Starts an activity on the UI thread, as Android does for its launch mode and flags.</summary>
        private static Activity StartNow(Activity caller, Intent intent, int requestCode, Type type)
        {
            var top = CurrentActivity;
            var singleTop = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0;
            if (top != null && top.GetType() == type && singleTop)
            {
                top.IsResumed = false;
                top.OnPause();
                top.OnNewIntent(intent);
                top.IsResumed = true;
                top.OnResume();
                return top;
            }
            Activity existing = null;
            if ((intent.Flags & ActivityFlags.ReorderToFront) != 0)
            {
                lock (gate)
                    existing = activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            }
            Pause(top);
            Activity started;
            if (existing != null)
            {
                lock (gate)
                {
                    activities.Remove(existing);
                    activities.Add(existing);
                }
                existing.OnNewIntent(intent);
                existing.OnRestart();
                existing.OnStart();
                existing.IsResumed = true;
                existing.OnResume();
                started = existing;
            }
            else
            {
                started = (Activity)Activator.CreateInstance(type);
                started.Intent = intent;
                started.Caller = caller;
                started.RequestCode = requestCode;
                lock (gate)
                    activities.Add(started);
                started.OnCreate(null);
                if (!started.IsFinishing)
                {
                    started.OnStart();
                    started.IsResumed = true;
                    started.OnResume();
                }
            }
            top?.OnStop();
            return started;
        }

        private static void Pause(Activity activity)
        {
            if (activity == null || !activity.IsResumed)
                return;
            activity.IsResumed = false;
            activity.OnPause();
        }

        private static void DeliverBroadcast(Intent intent)
        {
            var receivers = intent.ComponentType != null
                ? new[] { intent.ComponentType }
                : AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && Filters(t).Any(f => f.Actions.Contains(intent.Action))).ToArray();
            foreach (var type in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(global::Android.App.Application.Context, intent);
        }

        /// <summary>The app's activity whose intent filter takes the intent's action (and data scheme).</summary>
        private static Type ResolveActivity(Intent intent) =>
            intent.Action == null
                ? null
                : AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                    Filters(t).Any(f => f.Actions.Contains(intent.Action) && f.DataScheme == intent.Data?.Scheme));

        private static IEnumerable<IntentFilterAttribute> Filters(Type type) => type.GetCustomAttributes<IntentFilterAttribute>();

        /// <summary>The non-abstract types of the loaded assemblies built against this host.</summary>
        private static IEnumerable<Type> AppTypes()
        {
            var host = typeof(HostDevice).Assembly.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == host))
                .SelectMany(TypesOf)
                .Where(t => t.IsClass && !t.IsAbstract);
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // Dialogs, alerts and toasts

        /// <summary>The native dialogs showing, the top one last.</summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (gate)
                    return dialogs.ToArray();
            }
        }

        /// <summary>The Forms alerts, action sheets and prompts waiting for an answer, the newest last.</summary>
        public static IReadOnlyList<PageDialog> PageDialogs
        {
            get
            {
                lock (gate)
                    return pageDialogs.ToArray();
            }
        }

        /// <summary>Every toast shown, in order.</summary>
        public static IReadOnlyList<string> Toasts
        {
            get
            {
                lock (gate)
                    return toasts.ToArray();
            }
        }

        internal static void AddDialog(Dialog dialog)
        {
            lock (gate)
                dialogs.Add(dialog);
        }

        internal static void RemoveDialog(Dialog dialog)
        {
            lock (gate)
                dialogs.Remove(dialog);
        }

        internal static void AddPageDialog(PageDialog dialog)
        {
            lock (gate)
                pageDialogs.Add(dialog);
        }

        internal static bool RemovePageDialog(PageDialog dialog)
        {
            lock (gate)
                return pageDialogs.Remove(dialog);
        }

        internal static void AddToast(string text)
        {
            lock (gate)
                toasts.Add(text);
        }
    }

    /// <summary>An intent the app sent to another app (no activity of the app takes it).</summary>
    public sealed class OutsideIntent
    {
        internal OutsideIntent(Intent intent, Activity from, int requestCode)
        {
            Intent = intent;
            From = from;
            RequestCode = requestCode;
        }

        /// <summary>The activity that asked for a result, or null.</summary>
        public Activity From { get; }

        public Intent Intent { get; }

        public bool IsAnswered { get; private set; }

        /// <summary>The request code, or -1 when no result was asked for.</summary>
        public int RequestCode { get; }

        /// <summary>The other app returns: the asking activity gets the result (a picked file's URI in data).</summary>
        public void Answer(Result resultCode, Intent data)
        {
            if (IsAnswered || From == null || RequestCode < 0)
                return;
            IsAnswered = true;
            HostDevice.Run(() => From.OnActivityResult(RequestCode, resultCode, data));
        }
    }

    /// <summary>A Forms alert (DisplayAlert), action sheet (DisplayActionSheet) or prompt (DisplayPromptAsync).</summary>
    public sealed class PageDialog
    {
        private readonly AlertArguments alert;
        private readonly ActionSheetArguments sheet;
        private readonly PromptArguments prompt;

        internal PageDialog(Page page, AlertArguments alert)
        {
            Page = page;
            this.alert = alert;
            Title = alert.Title;
            Message = alert.Message;
            Buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null).ToArray();
        }

        internal PageDialog(Page page, ActionSheetArguments sheet)
        {
            Page = page;
            this.sheet = sheet;
            Title = sheet.Title;
            Buttons = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Cancel }).Where(b => b != null).ToArray();
        }

        internal PageDialog(Page page, PromptArguments prompt)
        {
            Page = page;
            this.prompt = prompt;
            Title = prompt.Title;
            Message = prompt.Message;
            Buttons = new[] { prompt.Accept, prompt.Cancel }.Where(b => b != null).ToArray();
        }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>A prompt's text box starts with this.</summary>
        public string InitialValue => prompt?.InitialValue;

        public bool IsPrompt => prompt != null;

        public string Message { get; }

        public Page Page { get; }

        public string Title { get; }

        /// <summary>Answers it: an alert or action sheet with the button pressed; a prompt with the text
        /// entered (null for its cancel button).</summary>
        public void Answer(string answer)
        {
            if (!HostDevice.RemovePageDialog(this))
                return;
            if (alert != null)
                alert.SetResult(answer != null && answer == alert.Accept);
            else if (sheet != null)
                sheet.SetResult(answer);
            else
                prompt.SetResult(answer);
        }

        /// <summary>Dismissed with the back key: like its cancel button.</summary>
        public void Cancel() => Answer(sheet?.Cancel);
    }
}
