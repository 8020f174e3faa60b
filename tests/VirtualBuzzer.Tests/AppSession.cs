/*
 * Sets up one test session: it starts a quiz server on a free local port, then launches the app's
 * assembly on a new device that keeps its data in a temporary folder, and then stores the server's
 * address as the app's ServerUrl preference. Tests drive the app through shell commands and screen
 * dumps, and they push hub calls through the server's command line. Dispose stops the device,
 * closes the game's static protocol, stops the server and deletes the folder. Tests run one at a
 * time because Shell, Device.Current and GameActivity.Game are static and would otherwise be
 * shared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.StandIn;
using VirtualBuzzer.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VirtualBuzzer.Tests
{
    // The app on the stand-in device against an in-process stand-in quiz server, driven as a player would.
    public sealed class AppSession : IDisposable
    {
        public readonly string DataDir = Directory.CreateTempSubdirectory("vb-device").FullName;
        public readonly QuizServer Server;
        public Device Device { get; private set; }

        public AppSession(QuizServerOptions options = null)
        {
            options ??= new QuizServerOptions();
            // Port 0 lets the system choose a free port; Start then reads the bound address back
            // into Server.Url and the options.
            options.Port = 0;
            Server = new QuizServer(options);
            Server.Start();
            Start();
            Device.SetPref("MainActivity", "ServerUrl", Server.Url);
        }

        public void Start()
        {
            // Each Start builds a new Device on the same DataDir, so after Restart the app finds
            // whatever the previous device stored there.
            Device = new Device(DataDir, typeof(VirtualBuzzer.Android.MainActivity).Assembly);
            Device.Launch();
        }

        public void Restart()
        {
            Device.Stop();
            Start();
        }

        public string Do(string command) => Shell.Execute(command);

        public string Screen() => Shell.Execute("screen");

        public void Send(string command) => Server.Command("send " + command);

        // Waits until the screen dump holds every text given; returns that dump.
        public string WaitScreen(params string[] texts)
        {
            var watch = Stopwatch.StartNew();
            var seen = string.Empty;
            while (watch.ElapsedMilliseconds < 10000)
            {
                var screen = Screen();
                // Dumps are added together rather than replaced, so a text that showed only
                // briefly still counts, and the texts need not all appear in the same dump.
                seen += screen;
                if (Array.TrueForAll(texts, t => seen.Contains(t)))
                {
                    return seen;
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("screen never showed " + string.Join(", ", texts) + ":\n" + seen);
        }

        public string JoinByPin(string name = "Bob", string pin = "12345")
        {
            Do("type EditText_Playername " + name);
            Do("tap ButtonPin");
            Do("type pincode " + pin);
            Do("tap login");
            return WaitScreen("== GameActivity");
        }

        public void Dispose()
        {
            Device.Stop();
            // The protocol hangs off a static member and so outlives the device; it is closed
            // before the server it talks to goes away.
            VirtualBuzzer.Android.GameActivity.Game.Protocol?.Close();
            Server.Dispose();
            Directory.Delete(DataDir, true);
        }
    }
}
