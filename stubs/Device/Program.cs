// Stand-in for the phone (the device stand-in): starts the app's MainLauncher activity on the Android
// host stand-in, as the launcher does, then reads the user's commands, one a line, from standard input
// and prints the screen after each (see Screen). `help` lists the commands. Lines starting with # are
// skipped, so a file of commands can be replayed with its notes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.BLE;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    /// <summary>
    /// Main picks the storage folder (writing a temp default back to EVMEZA_DEVICE_DIR when it is
    /// unset), loads the app assembly and passes it to Run, which starts HttpWatch before launching
    /// so the app's first requests are counted. Run then loops on input: Execute splits each line
    /// into a verb and its argument and dispatches it, and any exception becomes a line after '!'.
    /// After each command Settle waits up to five seconds for two idle checks in a row (UI thread
    /// idle, HttpWatch's counter at zero), then Screen.Render is asked for widgets only after
    /// widget commands. OnUi runs work on the UI thread, waiting at most 20 seconds.
    /// </summary>
    public static class Program
    {
        /// <summary>The app the phone runs: its Android head (loaded by name, as the launcher finds it).</summary>
        public const string AppAssemblyName = "EvmeZa.Droid";

        private const string Help = @"Commands (one a line; # starts a note):
  tap <text or name>        tap a button, text, row, tab, pin or toolbar item; 'tap outside' closes the popup;
                            'tap <name> x6' taps six times quickly; 'tap <name> #2' the second of that name
  hold <text or name>       touch and hold (a long press) what shows the text or has the name
  type <field>=<text>       type into an entry (by its name, placeholder or the label over it);
                            'type <field> #2=<text>' the second of that name
  pick <picker>=<item>      choose in a picker (a date as yyyy-MM-dd, a time as HH:mm); 'pick <picker> #2=<item>'
  answer <button or text>   answer the open alert, action sheet, prompt or dialog
  back                      the back key
  scan <qr text>            hold a QR code up to the camera
  file <path>               choose that file in the file picker the app opened
  gate <mac> on|off         put a Bluetooth gate in range, or take it away
  bluetooth on|off          turn the phone's Bluetooth on or off
  widget add                put the app's widget on the home screen
  widget tap <text>         tap a row or button of the widget
  widget show               show the screen with the widget
  push <title>|<body>[|key=value...]  a push message arrives
  notification tap <n>      tap notification n
  link <uri>                open a link (e.g. a deep link into the app)
  contact <name>|<phone>    add a contact to the phone's address book
  location <lat>,<lng>      put the phone at that position (what its location reports)
  open                      start the app from the launcher
  page <class name>         a test driver's entry (like a test activity): opens a new app page of that class
                            on the current navigation, for pages no menu of the app reaches
  wait <seconds>            let time pass (timers, server calls)
  screen                    print the screen again
  help                      this list
  quit                      end";

        private static Assembly app;

        public static int Main(string[] args)
        {
            var folder = Environment.GetEnvironmentVariable("EVMEZA_DEVICE_DIR");
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "evmeza-device");
                Environment.SetEnvironmentVariable("EVMEZA_DEVICE_DIR", folder);
            }
            Directory.CreateDirectory(folder);
            HostDevice.StorageRoot = Path.Combine(folder, "sdcard");
            // The phone stands in the city centre, between the two car parks of the backend's seed.
            Xamarin.Essentials.Geolocation.SetDeviceLocation(new Xamarin.Essentials.Location(3.1390, 101.6869));
            Console.Error.WriteLine($"Phone storage: {folder}");
            Console.Error.WriteLine($"Server: {Environment.GetEnvironmentVariable("EVMEZA_SERVER") ?? "(EVMEZA_SERVER is not set: the app's own hosts)"}");

            Assembly assembly;
            try
            {
                assembly = Assembly.Load(AppAssemblyName);
            }
            catch (FileNotFoundException)
            {
                Console.Error.WriteLine($"{AppAssemblyName} is not beside the device; build stubs/Device first.");
                return 1;
            }
            return Run(assembly, Console.In, Console.Out, !Console.IsInputRedirected);
        }

        /// <summary>Launches the app of the assembly, then answers commands from the input until it ends
        /// or says quit, writing each screen to the output. A user at the keyboard (interactive) gets a
        /// prompt; otherwise each command is written before its screen, so a replay reads as a session.</summary>
        public static int Run(Assembly appAssembly, TextReader input, TextWriter output, bool interactive)
        {
            app = appAssembly;
            HttpWatch.Start();
            try
            {
                HostDevice.Launch(app);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app can't start: " + (e is InvalidOperationException ? e.Message : e.ToString()));
                return 1;
            }
            Settle(TimeSpan.FromSeconds(10));
            Show(output, false);
            while (true)
            {
                if (interactive)
                {
                    output.Write("> ");
                    output.Flush();
                }
                var line = input.ReadLine()?.Trim();
                if (line == null)
                    break;
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;
                if (!interactive)
                    output.WriteLine("> " + line);
                if (line == "quit" || line == "exit")
                    break;
                if (line == "help")
                {
                    output.WriteLine(Help);
                    continue;
                }
                try
                {
                    var reply = Execute(line);
                    if (reply != null)
                        output.WriteLine(reply);
                }
                catch (Exception e)
                {
                    output.WriteLine("! " + Reason(e));
                }
                Settle(TimeSpan.FromSeconds(5));
                Show(output, line.StartsWith("widget", StringComparison.Ordinal));
            }
            return 0;
        }

        private static void Show(TextWriter output, bool widgets)
        {
            try
            {
                output.Write(Screen.Render(widgets));
            }
            catch (Exception e)
            {
                output.WriteLine("! The screen can't be read: " + Reason(e));
            }
            output.Flush();
        }

        /// <summary>A failed command's reason: the message of the device's own refusals, with the type of anything else.</summary>
        private static string Reason(Exception e) =>
            e is ArgumentException || e is InvalidOperationException || e is TimeoutException || e is IOException
                ? e.Message
                : $"{e.GetType().Name}: {e.Message}";

        private static string AddContact(string text)
        {
            var parts = text.Split('|');
            if (parts.Length != 2 || parts.Any(p => p.Trim().Length == 0))
                throw new ArgumentException("contact <name>|<phone>");
            var book = Xamarin.Essentials.Contacts.GetAllAsync().Result.ToList();
            book.Add(new Xamarin.Essentials.Contact(parts[0].Trim(), new[] { new Xamarin.Essentials.ContactPhone(parts[1].Trim()) }));
            Xamarin.Essentials.Contacts.SetDeviceContacts(book);
            return $"Contact added: {parts[0].Trim()} {parts[1].Trim()}";
        }

        private static string Locate(string text)
        {
            var parts = text.Split(',');
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            if (parts.Length != 2 || !double.TryParse(parts[0], System.Globalization.NumberStyles.Float, invariant, out var latitude)
                || !double.TryParse(parts[1], System.Globalization.NumberStyles.Float, invariant, out var longitude))
                throw new ArgumentException("location <lat>,<lng>");
            Xamarin.Essentials.Geolocation.SetDeviceLocation(new Xamarin.Essentials.Location(latitude, longitude));
            Thread.Sleep(TimeSpan.FromSeconds(2.5));    // the app reads the position every two seconds
            return $"The phone is at {latitude.ToString(invariant)},{longitude.ToString(invariant)}";
        }

        /// <summary>Does one command; returns a line to show before the screen, or null.</summary>
        public static string Execute(string line)
        {
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    var repeat = System.Text.RegularExpressions.Regex.Match(rest, @"^(.+) x(\d+)$");
                    if (repeat.Success)
                    {
                        // Quick taps in a row, as a finger taps again before the screen settles.
                        for (int i = int.Parse(repeat.Groups[2].Value); i > 0; i--)
                            Finder.Tap(repeat.Groups[1].Value.Trim());
                        return null;
                    }
                    var target = Nth(Need(rest, "tap <text or name>"));
                    return Finder.Tap(target.Name, target.Nth);
                case "hold":
                    return Finder.Hold(Need(rest, "hold <text or name>"));
                case "type":
                    var field = Nth(Key(rest, "type <field>=<text>"));
                    return Finder.Type(field.Name, Value(rest), field.Nth);
                case "pick":
                    var picker = Nth(Key(rest, "pick <picker>=<item>"));
                    return Finder.Pick(picker.Name, Value(rest), picker.Nth);
                case "answer":
                    return Finder.Answer(Need(rest, "answer <button or text>"));
                case "back":
                    Back();
                    return null;
                case "scan":
                    HostDevice.ShowToCamera(Need(rest, "scan <qr text>"));
                    return null;
                case "file":
                    return PickFile(Need(rest, "file <path>"));
                case "gate":
                    return Gate(rest);
                case "bluetooth":
                    var on = OnOff(rest, "bluetooth on|off");
                    HostDevice.SetBluetoothEnabled(on);
                    SimulatedRadio.SetBluetoothOn(on);
                    return "Bluetooth is " + (on ? "on" : "off");
                case "widget":
                    return Widget(rest);
                case "push":
                    return Push(Need(rest, "push <title>|<body>[|key=value...]"));
                case "notification":
                    return TapNotification(rest);
                case "link":
                    HostDevice.Deliver(new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(Need(rest, "link <uri>"))));
                    return null;
                case "contact":
                    return AddContact(Need(rest, "contact <name>|<phone>"));
                case "location":
                    return Locate(Need(rest, "location <lat>,<lng>"));
                case "open":
                    HostDevice.Launch(app);
                    return null;
                case "page":
                    return OpenPage(Need(rest, "page <class name>"));
                case "wait":
                    if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                        throw new ArgumentException("wait <seconds>");
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return null;
                case "screen":
                    return null;
                default:
                    throw new ArgumentException($"Unknown command '{verb}'; 'help' lists them.");
            }
        }

        /// <summary>Runs work on the app's UI thread and waits for it, as HostDevice.Run does, but gives up
        /// when the app does not answer (a phone would say the app is not responding).</summary>
        public static T OnUi<T>(Func<T> func)
        {
            var result = default(T);
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            HostDevice.Post(() =>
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
            if (!done.Wait(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("The app is not responding (its UI thread is busy).");
            error?.Throw();
            return result;
        }

        public static void OnUi(Action action) => OnUi<object>(() =>
        {
            action();
            return null;
        });

        /// <summary>Waits until the app has settled: its UI thread idle and no server call in flight, twice
        /// in a row 200 ms apart (or until the time is up).</summary>
        public static void Settle(TimeSpan max)
        {
            var clock = Stopwatch.StartNew();
            var quiet = 0;
            while (clock.Elapsed < max)
            {
                var idle = HostDevice.WaitForIdle(TimeSpan.FromSeconds(1)) && HttpWatch.InFlight == 0;
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= 2)
                    return;
                Thread.Sleep(200);
            }
        }

        /// <summary>The back key; while another app (a file picker) is open for the app, it goes back from there.</summary>
        private static void Back()
        {
            var waiting = Waiting();
            if (waiting != null)
                waiting.Answer(Result.Canceled, null);
            else
                HostDevice.PressBack();
        }

        /// <summary>The other app the app is waiting on for a result (a file picker), or null.</summary>
        internal static OutsideIntent Waiting() =>
            HostDevice.OutsideIntents.LastOrDefault(i => !i.IsAnswered && i.From != null && i.RequestCode >= 0);

        private static string PickFile(string path)
        {
            var waiting = Waiting() ?? throw new InvalidOperationException("No file picker is open.");
            var full = Path.GetFullPath(path);
            if (!File.Exists(full))
                throw new FileNotFoundException($"No file {full}.");
            waiting.Answer(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(full))));
            return $"Picked {full}";
        }

        /// <summary>Pushes a new instance of the app's page class (by its name) onto the shown page's navigation.</summary>
        private static string OpenPage(string name)
        {
            var type = app.GetReferencedAssemblies().Select(Assembly.Load).Append(app)
                .SelectMany(a => a.GetExportedTypes())
                .FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Xamarin.Forms.Page).IsAssignableFrom(t) && !t.IsAbstract)
                ?? throw new ArgumentException($"The app has no page class {name}.");
            OnUi(() => Screen.CurrentPage().Navigation.PushAsync((Xamarin.Forms.Page)Activator.CreateInstance(type)));
            return $"Opened {type.Name}";
        }

        private static string Gate(string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new ArgumentException("gate <mac> on|off");
            if (OnOff(parts[1], "gate <mac> on|off"))
                return $"Gate {SimulatedRadio.AddGate(parts[0])} is in range";
            return SimulatedRadio.RemoveGate(parts[0]) ? $"Gate {parts[0]} is out of range" : $"Gate {parts[0]} was not in range";
        }

        private static string Widget(string rest)
        {
            var space = rest.IndexOf(' ');
            var verb = space < 0 ? rest : rest.Substring(0, space);
            switch (verb)
            {
                case "add":
                    var provider = AppTypes().FirstOrDefault(t => typeof(Android.Appwidget.AppWidgetProvider).IsAssignableFrom(t))
                        ?? throw new InvalidOperationException("The app has no widget in this build.");
                    return $"Widget {HostDevice.AddWidget(provider)} added";
                case "tap":
                    return HomeScreen.Tap(Need(rest.Substring(3).Trim(), "widget tap <text>"));
                case "show":
                    return null;
                default:
                    throw new ArgumentException("widget add | widget show | widget tap <text>");
            }
        }

        private static string Push(string text)
        {
            var parts = text.Split('|');
            var data = new Dictionary<string, string> { ["title"] = parts[0].Trim() };
            if (parts.Length > 1)
                data["body"] = parts[1].Trim();
            foreach (var pair in parts.Skip(2))
            {
                var equals = pair.IndexOf('=');
                if (equals <= 0)
                    throw new ArgumentException($"'{pair}' is not key=value.");
                data[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
            }
            // Messages arrive on a worker thread of the messaging service.
            Task.Run(() => HostDevice.ReceivePushMessage(data)).Wait();
            return null;
        }

        private static string TapNotification(string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || parts[0] != "tap" || !int.TryParse(parts[1], out var n))
                throw new ArgumentException("notification tap <n>");
            var shade = HostDevice.Shade;
            if (n < 1 || n > shade.Count)
                throw new ArgumentException($"No notification {n}.");
            HostDevice.TapNotification(shade[n - 1].Key);
            return null;
        }

        /// <summary>The types of the app's assembly (what its manifest would list).</summary>
        internal static IEnumerable<Type> AppTypes()
        {
            try
            {
                return app.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static string Need(string value, string usage) =>
            value.Length > 0 ? value : throw new ArgumentException(usage);

        private static string Key(string rest, string usage)
        {
            var equals = rest.IndexOf('=');
            return equals > 0 ? rest.Substring(0, equals).Trim() : throw new ArgumentException(usage);
        }

        /// <summary>A name with its place among those of that name: "name #2" is the second, "name" the first.</summary>
        private static (string Name, int Nth) Nth(string name)
        {
            var nth = System.Text.RegularExpressions.Regex.Match(name, @"^(.+) #(\d+)$");
            return nth.Success ? (nth.Groups[1].Value.Trim(), int.Parse(nth.Groups[2].Value)) : (name, 1);
        }

        private static string Value(string rest) => rest.Substring(rest.IndexOf('=') + 1).Trim();

        private static bool OnOff(string value, string usage) =>
            value == "on" ? true : value == "off" ? false : throw new ArgumentException(usage);

        /// <summary>Counts the HTTP requests in flight (through the runtime's HTTP diagnostics), so the
        /// device knows when the app's server calls have come back.</summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            private static int inFlight;
            private static IDisposable subscription;

            public static int InFlight => Volatile.Read(ref inFlight);

            public static void Start()
            {
                if (subscription == null)
                    subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref inFlight);
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref inFlight);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
