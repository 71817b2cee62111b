using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace EvmeZa.Tests
{
    /// <summary>
    /// A user at the phone: the backend runs in this process on a free loopback port, the app runs on
    /// the phone stand-in (its own process, as stubs/start runs it) with a fresh storage folder, and
    /// each command returns the screen the phone printed after it.
    /// </summary>
    public sealed class PhoneSession : IAsyncDisposable
    {
        readonly WebApplication server;
        readonly ProcessStartInfo start;
        Process phone;
        readonly StringBuilder output = new StringBuilder();

        public ParkingServer.State State { get; }

        PhoneSession(WebApplication server, ProcessStartInfo start)
        {
            this.server = server;
            this.start = start;
            State = server.Services.GetRequiredService<ParkingServer.State>();
        }

        public static async Task<PhoneSession> StartAsync()
        {
            var (app, address) = await ParkingServer.Program.StartAsync();
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EvmeZa.sln")))
                root = Path.GetDirectoryName(root);
            string device = Directory.GetFiles(Path.Combine(root, "stubs", "Device", "bin"), "Device.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            var start = new ProcessStartInfo("dotnet", $"\"{device}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["EVMEZA_SERVER"] = address;
            start.Environment["EVMEZA_DEVICE_DIR"] = Path.Combine(Path.GetTempPath(), "evmeza-phone-" + Guid.NewGuid().ToString("N"));
            var session = new PhoneSession(app, start);
            session.Launch();
            return session;
        }

        /// <summary>Starts the phone's process (the app's launch) on the session's storage.</summary>
        void Launch()
        {
            int from;
            lock (output) from = output.Length;
            phone = Process.Start(start);
            phone.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            phone.ErrorDataReceived += (s, e) => { };
            phone.BeginOutputReadLine();
            phone.BeginErrorReadLine();
            First = WaitForScreen(from, TimeSpan.FromSeconds(60));
        }

        /// <summary>Quits the app's process and starts it again on the same storage, as a user who
        /// closed the app opens it again; returns the screen it opened on.</summary>
        public string Reopen()
        {
            Quit();
            Launch();
            return First;
        }

        /// <summary>Starts the phone and logs in as the seeded user 60123456789, as a user types it.</summary>
        public static async Task<PhoneSession> SignedInAsync()
        {
            var session = await StartAsync();
            session.Do("tap Log In");
            session.Do("type Contact=123456789");
            session.Do("type Password=Parking123");
            session.Do("tap Log In");
            return session;
        }

        /// <summary>The screen the app opened on.</summary>
        public string First { get; private set; }

        /// <summary>Types one command and returns the screen printed after it.</summary>
        public string Do(string command)
        {
            int from;
            lock (output) from = output.Length;
            phone.StandardInput.WriteLine(command);
            phone.StandardInput.Flush();
            return WaitForScreen(from, TimeSpan.FromSeconds(30));
        }

        /// <summary>What was printed after position from, once a screen has come and the phone has been quiet for a moment.</summary>
        string WaitForScreen(int from, TimeSpan max)
        {
            var deadline = DateTime.UtcNow + max;
            int seen = -1;
            while (DateTime.UtcNow < deadline && !phone.HasExited)
            {
                Thread.Sleep(400);
                int now;
                bool shown;
                lock (output)
                {
                    now = output.Length;
                    // Every screen has a heading line ("== page =="); the echo of the command comes before it.
                    shown = ("\n" + output.ToString(from, now - from)).Contains("\n== ");
                }
                if (shown && now == seen)
                    break;
                seen = now;
            }
            lock (output) return output.ToString(from, output.Length - from);
        }

        void Quit()
        {
            if (!phone.HasExited)
            {
                phone.StandardInput.WriteLine("quit");
                if (!phone.WaitForExit(10000))
                    phone.Kill(true);
            }
            phone.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            Quit();
            await server.DisposeAsync();
        }
    }
}
