/*
 * Checks how the game screen copes with a lost connection, with leaving by back or by the host's
 * close, and with rotation, by driving the app through an AppSession against the stub quiz server.
 * Each step waits on the visible result of the one before: WaitScreen for screen text,
 * Server.WaitFor for lines in the server log. Ask loads and begins a question in one go. Looks
 * snapshots the game content on the UI thread, so the rotation test can compare the screen before
 * and after the activity is recreated.
 */
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Activity = Android.App.Activity;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using VirtualBuzzer.Android;
using VirtualBuzzer.Stubs;
using Xunit;

namespace VirtualBuzzer.Tests
{
    public class ConnectionRotationTests
    {
        /// <summary>
        /// Builds a GUID-shaped id by zero-padding the question number to twelve digits, so n = 2
        /// gives ...-000000000002. It then sends LoadQuestion and BeginQuestion with that same id.
        /// The json argument is spliced in after the fixed fields, so it must begin with a field
        /// rather than a comma.
        /// </summary>
        static void Ask(AppSession app, int n, string json)
        {
            var id = $"00000000-0000-0000-0000-{n:D12}";
            app.Send($"LoadQuestion {{\"id\":\"{id}\",\"n\":{n},\"tq\":5,\"ct\":30,{json}}}");
            app.Send($"BeginQuestion \"{id}\"");
        }

        /// <summary>
        /// Runs the function on the UI thread against the activity that is on top at that moment
        /// and returns its result, because views are only read or changed there.
        /// </summary>
        static T OnTop<T>(System.Func<Activity, T> use) => UiThread.Invoke(() => use(Device.Current.TopActivity));

        [Fact]
        public void G21_lost_connection_dims_the_game_and_coming_back_catches_up()
        {
            using var app = new AppSession();
            app.JoinByPin();
            Ask(app, 1, "\"it\":4,\"qt\":\"Capital?\",\"a\":[\"Rome\",\"Paris\"]");
            app.WaitScreen("Button \"Paris\"\n");
            // Disposing the stub server drops the connection while question 1 is still on screen.
            app.Server.Dispose();
            app.WaitScreen("playerNumber TextView \"!\"", "playerName TextView \"Disconnected\"", "background #FF0000\n", "contentGame FrameLayout alpha 0.5\n");
            // Device.Tap returns the outcome of the touch as text; the dimmed window must refuse
            // it, not merely look disabled.
            Assert.Equal("refused: the window takes no touches", app.Device.Tap("\"Paris\""));
            // Question 2 is expected to appear only after the app registers again with its token
            // and asks for the current question.
            Ask(app, 2, "\"it\":4,\"qt\":\"Largest?\",\"a\":[\"Sun\",\"Moon\"]");
            app.Server.Start();
            app.Server.WaitFor("<- Reregister 12345");
            app.Server.WaitFor("<- GetCurrentQuestion");
            app.WaitScreen("playerNumber TextView \"1\"", "playerName TextView \"Bob\"", "Largest?", "Button \"Moon\"\n");
            Assert.DoesNotContain("#FF0000", app.Screen());
            Assert.Equal("ok", app.Device.Tap("\"Moon\""));
            // The answer goes out as Buzz with keypad 1 and the letter of the tapped answer; Moon
            // is the second answer, so B.
            app.Server.WaitFor("<- Buzz 1 B");
        }

        [Fact]
        public void G21_back_asks_before_leaving_and_the_hosts_close_returns_to_login()
        {
            using var app = new AppSession();
            app.JoinByPin();
            app.Do("back");
            app.WaitScreen("Leave the quiz?");
            // Answering no keeps the game open; only the positive answer leaves.
            app.Do("dialog negative");
            Assert.Contains("== GameActivity", app.Screen());
            app.Do("back");
            app.Do("dialog positive");
            // Leaving must close the connection on the server side as well as return to the login
            // screen.
            app.Server.WaitFor("- connection 1 closed");
            app.WaitScreen("== MainActivity", "pincode EditText");
            app.Do("tap login");
            app.WaitScreen("== GameActivity");
            // A Close sent by the host brings the player back to login with a hud message.
            app.Send("Close");
            app.WaitScreen("== MainActivity", "-- hud \"The quiz ended the connection\"");
            // leaving while the connection is down ends it: the server, back again, sees no reconnect
            app.Do("tap login");
            app.WaitScreen("== GameActivity");
            app.Server.Dispose();
            app.WaitScreen("playerName TextView \"Disconnected\"");
            app.Do("back");
            app.Do("dialog positive");
            app.WaitScreen("== MainActivity", "pincode EditText");
            app.Server.Start();
            // The server logs no reconnect line within 6000 ms, so the timeout is the expected
            // outcome here.
            Assert.Throws<System.TimeoutException>(() => app.Server.WaitFor("~ connection", 6000));
        }

        // The texts, pictures, enabled and alpha of the game's content (question input or full-screen content) on the top activity.
        static string Looks() => OnTop(a =>
        {
            var sb = new StringBuilder();
            void Add(View v)
            {
                // Hidden views and their whole subtrees are skipped, so parts that are gone after
                // recreation are left out of the comparison.
                if (v.Visibility != ViewStates.Visible) return;
                // Only non-empty text views and image views produce a line; containers are walked
                // but not printed. Ids whose top byte is 0x7f (the app's own resources) are
                // printed, and any other id prints as 0, so ids assigned at runtime can't make the
                // before and after text differ. Alpha prints with two decimals, so 0.5 becomes
                // 0.50.
                if (v is TextView { Text.Length: > 0 } || v is ImageView)
                    sb.AppendLine($"{(v.Id >> 24 == 0x7f ? v.Id : 0)} {v.GetType().Name} {(v as TextView)?.Text} {v.Enabled} {v.Alpha:0.00}");
                if (v is ViewGroup g) for (var i = 0; i < g.ChildCount; i++) Add(g.GetChildAt(i));
            }
            Add(a.FindViewById(Resource.Id.contentGame));
            Add(a.FindViewById(Resource.Id.content_fullscreen));
            return sb.ToString();
        });

        [Theory]
        [InlineData("choice"), InlineData("ordered"), InlineData("text"), InlineData("score"), InlineData("bingo")]
        public void G23_rotate_brings_the_screen_back_as_it_was(string screen)
        {
            // A fresh temp folder is served as the quiz files, so the CardUrl card.json resolves
            // to the file written next.
            var files = Directory.CreateTempSubdirectory("vb-files").FullName;
            // Writes 25 cells showing W0 to W24. The centre cell, index 12, gets type 5 and every
            // other cell gets type 1.
            File.WriteAllText(System.IO.Path.Combine(files, "card.json"), "{\"CardType\":0,\"Cells\":[" + string.Join(",", Enumerable.Range(0, 25).Select(i =>
                $"{{\"Id\":\"00000000-0000-0000-0000-{i:D12}\",\"Index\":{i},\"Type\":{(i == 12 ? 5 : 1)},\"DisplayText\":\"W{i}\"}}")) + "]}");
            using var app = new AppSession(new QuizServerOptions { Files = files });
            app.JoinByPin();
            // Each case leaves the screen holding some player input or state that has to survive
            // the rotation.
            switch (screen)
            {
                case "choice":
                    Ask(app, 1, "\"it\":4,\"qt\":\"Capital?\",\"a\":[\"Rome\",\"Paris\",\"Oslo\"]");
                    app.WaitScreen("Button \"Oslo\"\n");
                    app.Do("tap \"Paris\"");
                    app.Server.WaitFor("<- Buzz 1 B");
                    break;
                case "ordered":
                    Ask(app, 1, "\"it\":4,\"qt\":\"Order?\",\"a\":[\"X\",\"Y\",\"Z\",\"W\"],\"io\":true");
                    app.WaitScreen("Button \"W\"\n");
                    // Tapping Z then X puts X second, so the test waits for the place number 2 to
                    // show.
                    app.Do("tap \"Z\"");
                    app.Do("tap \"X\"");
                    app.WaitScreen("TextView \"2\"");
                    break;
                case "text":
                    Ask(app, 1, "\"it\":7,\"qt\":\"Text?\",\"ca\":2");
                    app.WaitScreen("hint \"Answer 2\"");
                    // Sets the first answer field's text directly on the UI thread, so typed text
                    // must come back after recreation.
                    OnTop(a => ((TextView)a.FindViewById<ViewGroup>(Resource.Id.text_container).GetChildAt(0)).Text = "Paris");
                    break;
                case "score":
                    // The screen is expected to show 3rd, 120 and "10 teams playing"; the fourth
                    // number is not checked here.
                    app.Send("ShowIntermediateScore 3 120 10 4");
                    app.WaitScreen("\"3rd\"", "\"120\"", "10 teams playing");
                    break;
                case "bingo":
                    app.Send("LoadBingoCard {\"Patterns\":[1],\"CardUrl\":\"card.json\",\"PatternIndex\":0,\"ConfirmClaim\":false}");
                    app.WaitScreen("\"W24\"", "image ic_star_white_18dp background ");
                    app.Do("tap \"W3\"");
                    break;
            }
            string before = null;
            // Reads Looks up to 10 times, 300 ms apart, and stops as soon as two reads in a row
            // match, so late updates have settled. For example, a first read A differs from null
            // and becomes before; a second read A equals it and stops the loop. If the reads never
            // settle, before holds the last read.
            for (var i = 0; i < 10 && Looks() is var now && now != before; i++, Thread.Sleep(300)) before = now;
            app.Do("rotate");
            // Recreation after the rotate happens asynchronously, so Looks is polled every 100 ms
            // for up to 3000 ms before the final comparison.
            var watch = Stopwatch.StartNew();
            while (Looks() != before && watch.ElapsedMilliseconds < 3000) Thread.Sleep(100);
            Assert.Equal(before, Looks());
            // Confirms the activity really was recreated in landscape, so the match is not just
            // the unrotated screen.
            Assert.Contains("== GameActivity (landscape)", app.Screen());
            Directory.Delete(files, true);
        }
    }
}
