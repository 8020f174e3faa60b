/*
 * Walks the login screen from end to end: the player name, the PIN dialog, the ticket and group
 * dialog, each refusal message, joining over WiFi, and the settings drawer. Every test starts its
 * own AppSession. The session's stub server can be disposed and started again, and can be set up
 * with a slot count, tickets, groups or no announcement. Some tests also start a separate
 * QuizServer to be found on the network. Values typed in or set with pref carry over a Restart,
 * and several tests rely on this.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.StandIn;
using VirtualBuzzer.Android;
using VirtualBuzzer.Stubs;
using Xunit;

namespace VirtualBuzzer.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The match ends at the newline right after the quotes, so it only matches the enabled
        /// button; a disabled button has more text there.
        /// </summary>
        const string WifiFound = "ButtonWifi Button \"Join over WiFi\"\n";

        [Fact]
        public void L1_start_shows_the_login_screen_and_checks_for_an_update()
        {
            using var app = new AppSession();
            // The navigation menu and the store's update answer must both show at start, and no
            // runtime crash may be logged.
            var screen = app.WaitScreen("EditText_Playername EditText", "ButtonPin Button", "ButtonWifi Button", "nav_settings", "store: no update available");
            Assert.DoesNotContain("E/AndroidRuntime", screen);
        }

        [Fact]
        public void L2_a_name_is_required_and_kept_for_the_next_start()
        {
            using var app = new AppSession();
            app.WaitScreen(WifiFound);
            app.Do("tap ButtonPin");
            // With no name, the WiFi tap is not refused; like the PIN tap, it only shows the name
            // toast.
            Assert.DoesNotContain("refused", app.Do("tap ButtonWifi"));
            var screen = app.Screen();
            // Splitting on the toast text yields one more part than there are toasts, so two
            // toasts give three parts.
            Assert.Equal(2, screen.Split("toast: Please enter your name first").Length - 1);
            Assert.DoesNotContain("pincode", screen);
            app.Do("type EditText_Playername Bob");
            app.Do("tap ButtonPin");
            app.WaitScreen("pincode EditText");
            app.Restart();
            app.WaitScreen("EditText_Playername EditText \"Bob\"");
        }

        [Fact]
        public void L3_join_by_pin_opens_the_game_screen()
        {
            using var app = new AppSession();
            app.WaitScreen("topShine ImageView transparent");
            // Keeps the first login screen's shine view so it can still be read after that screen
            // is gone.
            var shine = UiThread.Invoke(() => Device.Current.TopActivity.FindViewById(Resource.Id.topShine));
            app.Do("type EditText_Playername Bob");
            app.Do("tap ButtonPin");
            // The dialog's own back button and the system back must both close the PIN dialog.
            app.Do("tap back");
            app.WaitScreen("ButtonPin Button");
            app.Do("tap ButtonPin");
            app.Do("back");
            app.WaitScreen("ButtonPin Button");
            app.Do("tap ButtonPin");
            // A four-digit PIN and one containing a letter both get the same toast, and neither
            // connects.
            foreach (var pin in new[] { "1234", "12a45" })
            {
                app.Do("type pincode " + pin);
                app.Do("tap login");
                Assert.Contains("toast: Please enter a valid PIN of at least 5 digits", app.Screen());
            }
            app.Do("type pincode 12345");
            app.Do("tap login");
            app.WaitScreen("-- hud \"Connecting…\"", "== GameActivity", "playerNumber TextView \"1\"", "playerName TextView \"Bob\"");
            app.Server.WaitFor("<- Register {\"p\":\"12345\"");
            // the first login screen's pulse stopped with its view: its last pulse came to rest
            var watch = Stopwatch.StartNew();
            while (UiThread.Invoke(() => shine.ScaleX) != 2 && watch.ElapsedMilliseconds < 6000) Thread.Sleep(100);
            // The value is compared exactly to 2, so the pulse must come to rest on its end value
            // rather than stop partway through.
            Assert.Equal(2, UiThread.Invoke(() => shine.ScaleX));
        }

        [Fact]
        public void L4_each_refusal_shows_its_own_message_and_joining_again_works()
        {
            // A single slot, so once Bob holds it, Carl is refused because the quiz is full.
            using var app = new AppSession(new QuizServerOptions { Slots = 1 });
            // Each refusal must show its toast and leave no connecting spinner behind.
            void Refused(string message)
            {
                app.WaitScreen("toast: " + message);
                Assert.DoesNotContain("-- hud \"Connecting…\"", app.Screen());
            }
            app.Do("type EditText_Playername Bob");
            app.Do("tap ButtonPin");
            app.Do("type pincode 54321");
            app.Do("tap login");
            Refused("Unknown PIN 54321");
            // With the PIN dialog still open, the test sends each refusal reply itself.
            app.Send("Blacklisted 30");
            Refused("Too many attempts, try again in 30 seconds");
            app.Send("Registered \"tok\" 1");
            Refused("The quiz server is too old for this app");
            // The app is expected to close the connection after the old-server refusal.
            app.Server.WaitFor("- connection 1 closed");
            // The server sees the close before the app has done with it; joining again goes after that.
            System.Threading.SpinWait.SpinUntil(() => VirtualBuzzer.Android.GameActivity.Game.Protocol.Nickname == null, 5000);
            app.Do("type pincode 12345");
            // Both taps in one turn of the UI thread, so the second always comes while the first is still connecting.
            global::Android.StandIn.UiThread.Invoke(() => app.Device.Tap("login") + app.Device.Tap("login"));
            app.WaitScreen("toast: Still connecting, please wait", "== GameActivity");
            app.Do("back");
            app.Do("dialog positive");
            app.WaitScreen("pincode EditText");
            // A new uid makes Bob look like another player using a name that is already taken.
            app.Do("pref MainActivity uid " + Guid.NewGuid());
            app.Do("tap login");
            Refused("This name is already used by another player, choose another one");
            app.Do("tap back");
            app.Do("type EditText_Playername Carl");
            app.Do("tap ButtonPin");
            app.Do("type pincode 12345");
            app.Do("tap login");
            // Carl is refused because Bob's earlier registration still holds the only slot, as the
            // name refusal showed.
            Refused("The quiz is full, no more players can join");
        }

        [Fact]
        public void L4_an_unreachable_server_is_reported_and_the_spinner_goes()
        {
            using var app = new AppSession();
            app.Do("pref MainActivity ServerUrl http://127.0.0.1:1");
            app.Do("type EditText_Playername Bob");
            app.Do("tap ButtonPin");
            app.Do("type pincode 12345");
            app.Do("tap login");
            app.WaitScreen("toast: Could not find a quiz server for PIN 12345");
            Assert.DoesNotContain("-- hud \"Connecting…\"", app.Screen());
        }

        [Fact]
        public void L5_ticket_and_group_dialog_joins_with_them_and_asks_again_when_refused()
        {
            using var app = new AppSession(new QuizServerOptions { Tickets = ["T1"], Groups = ["Red", "Blue"] });
            void Connect(string ticket, int group)
            {
                // The dialog opens with Join disabled and both groups listed.
                app.WaitScreen("connectButton Button \"Join\" disabled", "- TextView \"Blue\"");
                app.Do("type ticketEditText " + ticket);
                // A ticket alone leaves Join disabled; picking a group, by zero-based index (0 is
                // Red), enables it.
                Assert.Contains("connectButton Button \"Join\" disabled", app.Screen());
                app.Do("item groupListView " + group);
                Assert.DoesNotContain("disabled", app.Screen());
                app.Do("tap connectButton");
            }
            var uid = Guid.NewGuid();
            app.Do("pref MainActivity uid " + uid);
            app.Do("type EditText_Playername Bob");
            app.Do("tap ButtonPin");
            app.Do("type pincode 12345");
            app.Do("tap login");
            Connect("T9", 1);
            // After the refusal the typed ticket is kept, but Join is disabled again, so the group
            // must be picked again.
            app.WaitScreen("toast: This ticket is not valid", "ticketEditText EditText \"T9\"", "connectButton Button \"Join\" disabled");
            Connect("T1", 0);
            app.WaitScreen("== GameActivity", "playerName TextView \"Bob - Red\"");
            // Register carries the PIN, the uid, the name, the ticket and the chosen group's name.
            app.Server.WaitFor($"<- Register {{\"p\":\"12345\",\"uid\":\"{uid}\",\"nn\":\"Bob\",\"c\":2,\"t\":\"T1\",\"g\":\"Red\"");
            app.Do("back");
            app.Do("dialog positive");
            app.Do("tap back");
            app.Do("type EditText_Playername Carl");
            app.Do("pref MainActivity uid " + Guid.NewGuid());
            app.Do("tap ButtonPin");
            app.Do("type pincode 12345");
            app.Do("tap login");
            Connect("T1", 1);
            // Carl, with a new uid, tries T1, which Bob already used on keypad 1.
            app.WaitScreen("toast: This ticket is already used by Bob on keypad 1", "connectButton Button \"Join\" disabled");
        }

        [Fact]
        public void L5_a_join_from_the_ticket_dialog_that_cannot_connect_says_why()
        {
            using var app = new AppSession(new QuizServerOptions { Tickets = ["T1"] });
            app.Do("type EditText_Playername Bob");
            app.Do("tap ButtonPin");
            app.Do("type pincode 12345");
            app.Do("tap login");
            app.WaitScreen("connectButton Button \"Join\" disabled");
            // The server goes away while the ticket dialog is open, so the join can only fail to
            // connect.
            app.Server.Dispose();
            app.Do("type ticketEditText T1");
            app.Do("tap connectButton");
            app.WaitScreen("toast: Could not connect to the quiz: ");
            app.Server.Start();
        }

        [Fact]
        public void L6_join_over_wifi_by_the_announcement_or_the_hidden_ip_field()
        {
            // Made before the app, so that it goes after the app: a connection left reconnecting would drop a later test's game.
            using var server = new QuizServer(new QuizServerOptions { Port = 8080, Announce = null });
            using var app = new AppSession();
            app.Do("type EditText_Playername Bob");
            app.WaitScreen(WifiFound, "toast: A quiz was found on your WiFi network");
            app.Do("tap ButtonWifi");
            app.WaitScreen("== GameActivity", "playerName TextView \"Bob\"");
            // A WiFi join registers with PIN 00000.
            app.Server.WaitFor("<- Register {\"p\":\"00000\"");
            app.Do("back");
            app.Do("dialog positive");
            app.Do("wait 600");
            app.Do("wifi off");
            // With WiFi off, the WiFi button is shown disabled.
            Assert.Contains("ButtonWifi Button \"Join over WiFi\" disabled", app.Screen());
            app.Do("tap ButtonPin");
            app.Do("back");
            app.WaitScreen("toast: Connect to a WiFi network to find a quiz on the local network");
            app.Do("wifi on");
            // Eleven taps on ThreeLines reveal the hidden IP field, and the QR buttons must not
            // show alongside it.
            for (int i = 0; i < 11; i++)
            {
                app.Do("tap ThreeLines");
            }
            var screen = app.Screen();
            Assert.Contains("tvIpAdress EditText", screen);
            Assert.DoesNotContain("layoutQRCodeButtons", screen);
            // The extra server starts only now, so finding it depends on the address typed next.
            server.Start();
            app.Do("type tvIpAdress 127.0.0.1");
            app.WaitScreen("toast: A quiz was found on your WiFi network");
            app.Do("tap ButtonWifi");
            // This registration must reach the extra server, not the session's own.
            server.WaitFor("<- Register {\"p\":\"00000\"");
            app.WaitScreen("== GameActivity");
        }

        [Fact]
        public void L6_the_search_goes_on_after_a_system_dialog_paused_the_login_screen()
        {
            // The session's server stays silent, so the only quiz to find is the one started after
            // the pause.
            using var app = new AppSession(new QuizServerOptions { Announce = null });
            app.Do("wait 600");
            // Stands in for a system dialog pausing the login screen; the search must still run
            // after the resume.
            app.Device.PauseAndResume();
            using var server = new QuizServer(new QuizServerOptions { Port = 0 });
            server.Start();
            app.WaitScreen(WifiFound, "toast: A quiz was found on your WiFi network");
        }

        [Fact]
        public void L7_menu_settings_are_kept_and_the_pages_open()
        {
            using var app = new AppSession();
            app.Do("menu nav_settings");
            // Defaults: keep screen on and sound effects are checked, force portrait is not.
            app.WaitScreen("CheckBoxKeepScreenOn CheckBox [x]", "CheckBoxForcePortrait CheckBox [ ]", "CheckBoxSoundEffects CheckBox [x]");
            app.Do("tap CheckBoxKeepScreenOn");
            app.Do("tap CheckBoxForcePortrait");
            app.Do("tap CheckBoxSoundEffects");
            app.Restart();
            app.Do("menu nav_settings");
            // After the restart, all three toggled values must read back flipped.
            app.WaitScreen("CheckBoxKeepScreenOn CheckBox [ ]", "CheckBoxForcePortrait CheckBox [x]", "CheckBoxSoundEffects CheckBox [ ]");
            // back with the drawer open closes the drawer first
            var drawer = UiThread.Invoke(() => Device.Current.TopActivity.FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout));
            UiThread.Invoke(() => drawer.OpenDrawer((int)global::Android.Views.GravityFlags.Start));
            // The first back only closes the open drawer, and the settings screen stays.
            app.Do("back");
            Assert.Contains("CheckBoxKeepScreenOn", app.Screen());
            Assert.False(UiThread.Invoke(() => drawer.IsDrawerOpen((int)global::Android.Views.GravityFlags.Start)));
            app.Do("back");
            app.JoinByPin();
            app.Do("rotate");
            // Force portrait was switched on, so the header after rotating must carry no landscape
            // suffix.
            Assert.Contains("== GameActivity\n", app.Screen());
            app.Do("back");
            app.Do("dialog positive");
            app.WaitScreen("== MainActivity");
            app.Do("menu nav_terms");
            app.WaitScreen("webview WebView page file:///android_asset/buzzer_terms_and_conditions.html");
            app.Do("menu nav_privacy");
            app.WaitScreen("webview WebView page file:///android_asset/buzzer_privacy_policy.html");
            app.Do("menu nav_about");
            app.WaitScreen("TextView_Version TextView \"1.0 build 1\"");
            app.Do("tap titleMail2");
            app.Do("menu nav_rate");
            // Rating must open a VIEW intent and log the store review page for the app's package.
            app.WaitScreen("act=android.intent.action.VIEW dat=https://www.buzzer-vendor.example/", "log: store review page com.example.virtualbuzzer");
        }
    }
}
