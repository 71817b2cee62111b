// Stand-in for Mono.Android's Android.OS (the Android host, not available here): bundles, build
// information, storage folders, the vibrator, and loopers. The main looper is the app's one UI
// thread; a HandlerThread runs its own looper thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public int GetInt(string key, int defaultValue) => Get(key) is int value ? value : defaultValue;

        public string GetString(string key) => Get(key) as string;

        public ICollection<string> KeySet() => values.Keys;

        public void PutInt(string key, int value) => values[key] = value;

        internal void Put(string key, object value) => values[key] = value;
    }

    /// <summary>The phone's build. Settable so a run can play an older Android.</summary>
    public static class Build
    {
        public static string Model { get; set; } = "Headless Phone";

        public static class VERSION
        {
            public static string Release { get; set; } = "13";

            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        Oreo = 26,
        P = 28,
        Q = 29,
        S = 31,
        Tiramisu = 33,
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(HostDevice.StorageRoot);
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Always true and vibrating does nothing; Android reports the hardware and runs the
        /// vibration.
        /// </summary>
        public bool HasVibrator => true;

        public void Vibrate(VibrationEffect vibe)
        {
        }

        public void Vibrate(long[] pattern, int repeat)
        {
        }
    }

    public class VibrationEffect : Java.Lang.Object
    {
        /// <summary>
        /// The timings and repeat are ignored; Android's version checks them and throws for a
        /// repeat index out of range.
        /// </summary>
        public static VibrationEffect CreateWaveform(long[] timings, int repeat) => new VibrationEffect();
    }

    public interface IBinder : IJavaObject
    {
    }

    /// <summary>A message queue served by one thread. The main looper's thread is the UI thread, with a
    /// synchronization context so that awaits on it come back to it.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper("main", true));
        [ThreadStatic]
        private static Looper current;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private int pending;

        private Looper(string name, bool isMain)
        {
            thread = new Thread(() => Loop(isMain)) { IsBackground = true, Name = name };
            thread.Start();
        }

        public static Looper MainLooper => main.Value;

        internal bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>Nothing queued and nothing running.</summary>
        internal bool IsIdle => Volatile.Read(ref pending) == 0;

        public static Looper MyLooper() => current;

        internal static Looper StartNew(string name) => new Looper(name, false);

        internal void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending);
            }
        }

        internal void Quit() => queue.CompleteAdding();

        private void Loop(bool isMain)
        {
            current = this;
            if (isMain)
                SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    HostDevice.ReportCrash(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperContext(Looper looper)
            {
                this.looper = looper;
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                    d(state);
                else
                    HostDevice.Run(() => d(state));
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        internal Looper Looper { get; }

        public bool Post(Action action)
        {
            // True is returned even after the looper has quit, when the action is dropped; Android
            // returns false then.
            Looper.Post(action);
            return true;
        }
    }

    public class HandlerThread : Java.Lang.Object
    {
        private readonly string name;

        public HandlerThread(string name)
        {
            this.name = name;
        }

        public Looper Looper { get; private set; }

        public void Start() => Looper = Looper.StartNew(name);

        public bool QuitSafely()
        {
            Looper?.Quit();
            return Looper != null;
        }
    }

    /// <summary>A message for a handler. Nothing here sends one, so sending it does nothing.</summary>
    public sealed class Message : Java.Lang.Object
    {
        public Java.Lang.Object Obj { get; set; }

        public void SendToTarget()
        {
        }
    }
}
