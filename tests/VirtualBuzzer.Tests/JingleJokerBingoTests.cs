/*
 * Checks the jingle picker, the joker popup and the bingo card through AppSession and the stub
 * quiz server. Jingles is a tree sent as SelectJingle: entries with t 1 are folders that may hold
 * entries in c, and entries with t 0 are files addressed by their path p. BingoSession writes a
 * 25-cell card into a temp folder served as the quiz files, can switch sound effects off in
 * settings before joining, and then loads the card. The bingo tests therefore begin on a card that
 * is already shown.
 */
using System.IO;
using System.Linq;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using VirtualBuzzer.Android;
using VirtualBuzzer.Stubs;
using Xunit;

namespace VirtualBuzzer.Tests
{
    public class JingleJokerBingoTests
    {
        /// <summary>
        /// Rock holds a.mp3 and b.mp3, while Empty has no children; Empty is the entry the refusal
        /// test picks.
        /// </summary>
        const string Jingles = "SelectJingle {\"n\":[{\"t\":1,\"p\":\"Rock\",\"n\":\"Rock\",\"c\":[{\"t\":0,\"p\":\"Rock/a.mp3\",\"n\":\"a.mp3\"},{\"t\":0,\"p\":\"Rock/b.mp3\",\"n\":\"b.mp3\"}]},{\"t\":1,\"p\":\"Empty\",\"n\":\"Empty\"}]}";

        [Fact]
        public void G18_jingle_chosen_in_the_folder_tree_is_selected()
        {
            using var app = new AppSession();
            app.JoinByPin();
            app.Send(Jingles);
            // Files inside a folder stay hidden until the folder is tapped, and Select stays
            // disabled until an entry is checked.
            Assert.DoesNotContain("a.mp3", app.WaitScreen("== SelectJingleActivity", "\"Rock\"", "button_next Button \"Select\" disabled"));
            app.Do("tap \"Rock\"");
            app.Do("tap \"b.mp3\"");
            app.WaitScreen("[x] \"\"", "button_next Button \"Select\"\n");
            app.Do("tap button_next");
            // The reply carries the keypad number and the chosen entry's path, not its display
            // name.
            app.Server.WaitFor("<- SelectJingle 1 Rock/b.mp3");
            app.WaitScreen("== GameActivity", "toast: Your jingle is now b.mp3");
        }

        [Fact]
        public void G18_refused_jingle_shows_the_failure_and_the_host_closing_closes_the_screen()
        {
            using var app = new AppSession();
            app.JoinByPin();
            app.Send(Jingles);
            app.WaitScreen("== SelectJingleActivity");
            app.Do("tap \"Empty\"");
            app.Do("tap button_next");
            app.Server.WaitFor("<- SelectJingle 1 Empty");
            // Choosing the Empty folder is expected to be refused with this message, and the
            // picker stays open until the host closes.
            app.WaitScreen("-- hud \"This jingle could not be selected, choose another one\"");
            app.Send("Close");
            // Only the text after the last MainActivity header is checked, so the picker must be
            // gone rather than left behind the login screen.
            Assert.DoesNotContain("SelectJingleActivity", app.WaitScreen("== MainActivity").Split("== MainActivity").Last());
        }

        [Fact]
        public void G19_joker_chosen_in_the_popup_is_played()
        {
            using var app = new AppSession();
            // The two jokers are sent before joining, so they are already in place when the
            // question begins.
            app.Send("UpdateKeypadSettings {\"jk\":[{\"n\":\"double\",\"dn\":\"Double points\",\"a\":1},{\"n\":\"fifty\",\"dn\":\"50/50\",\"a\":2}]}");
            app.JoinByPin();
            app.Send("LoadQuestion {\"id\":\"11111111-1111-1111-1111-111111111111\",\"n\":1,\"tq\":3,\"qt\":\"Capital?\",\"a\":[\"Rome\",\"Paris\"],\"ct\":20,\"o\":8}");
            app.Send("BeginQuestion \"11111111-1111-1111-1111-111111111111\"");
            app.WaitScreen("\"Capital?\"", "jokerBar FloatingActionButton");
            app.Do("tap jokerBar");
            // The popup lists jokers by display name at zero-based positions. Picking position 1
            // must send that joker's n value, fifty, not its display text.
            app.WaitScreen("-- popup 0 \"Double points\", 1 \"50/50\"");
            app.Do("popup 1");
            Assert.Contains("\"n\":\"fifty\"", app.Server.WaitFor("<- PlayJoker 1 "));
        }

        [Fact]
        public void G20_bingo_card_cells_are_selected_claimed_and_confirmed_as_coins()
        {
            using var app = BingoSession();
            // Cell names are a column letter plus a row, so index = (row - 1) * 5 + column: a1, b1
            // and c1 are 0, 1 and 2, and c3 is 12, the centre. Each cell is expected to render by
            // its type. Cell 0 shows its text, cell 1 its image, cell 2 an empty text button and
            // the centre a star.
            app.WaitScreen("tb_a1 Button \"Paris\"", "ib_b1 ImageButton image bitmap 1x1", "tb_c1 Button \"\"", "ib_c3 ImageButton image ic_star_white_18dp", "bingopattern ImageView image bitmap");
            // With nothing selected, the claim shows a tooltip instead.
            app.Do("tap BingoClaimButton");
            app.WaitScreen("-- tooltip \"Select the cells of your bingo first\"");
            app.Do("tap tb_a1");
            app.Do("tap ib_b1");
            // Tapping e1 twice leaves it unselected, so e1 (index 4) must appear neither on the
            // card nor in the claim.
            app.Do("tap tb_e1");
            app.Do("tap tb_e1");
            app.Send("ShowIntermediateScore 2 30 5 3");
            app.WaitScreen("rank_value");
            app.Send("HideIntermediateScore");
            // Only the text after the score's rank_value is checked. After the score is shown and
            // hidden, a1 and b1 must still carry their v_ markers.
            var card = app.WaitScreen("v_a1 ImageView image", "v_b1 ImageView image").Split("rank_value").Last();
            Assert.DoesNotContain("v_e1", card);
            // After a restart and a second join, the same selection must come back for this card.
            app.Restart();
            app.JoinByPin();
            card = app.WaitScreen("v_a1 ImageView image", "v_b1 ImageView image").Split("== GameActivity").Last();
            Assert.DoesNotContain("v_e1", card);
            // a bingo question begun while the scores show brings the card back
            app.Send("ShowIntermediateScore 2 30 5 3");
            app.WaitScreen("rank_value");
            app.Send("LoadQuestion {\"id\":\"22222222-2222-2222-2222-222222222222\",\"qt\":\"Where is the Eiffel tower?\",\"ib\":true}");
            app.Send("BeginQuestion \"22222222-2222-2222-2222-222222222222\"");
            app.WaitScreen("tv_question TextView \"Where is the Eiffel tower?\"");
            app.Do("tap BingoClaimButton");
            // Substring(14) strips the 14-character prefix "<- ClaimBingo " and leaves the JSON.
            var cells = JObject.Parse(app.Server.WaitFor("<- ClaimBingo ").Substring(14))["Cells"];
            // Expected: indexes 0 and 1 with state 1 from the taps, and the centre, 12, with state
            // 0 even though it was never tapped.
            Assert.Equal(new[] { "0 1", "1 1", "12 0" }, cells.Select(c => c["Index"] + " " + c["State"]));
            // Confirming exactly the claimed cells turns a1 and b1 into selected coins and plays
            // the balloons and the bell.
            app.Send("ValidateBingoClaim {\"Cells\":[0,1,12]}");
            app.WaitScreen("ib_a1 ImageButton image bingo_coin_holo_selected", "ib_b1 ImageButton image bingo_coin_holo_selected", "animation balloons playing", "log: sound bell");
        }

        [Fact]
        public void G20_refused_claims_show_their_messages_and_a_false_bingo_plays_no_sound_when_sounds_are_off()
        {
            using var app = BingoSession(soundsOff: true);
            app.WaitScreen("tb_a1 Button \"Paris\"");
            // Each refusal flag sent alone gets its own tooltip.
            app.Send("ValidateBingoClaim {\"LockedOut\":true}");
            app.WaitScreen("-- tooltip \"You cannot claim bingo right now\"");
            app.Send("ValidateBingoClaim {\"ExcludedForPattern\":true}");
            app.WaitScreen("-- tooltip \"You are excluded from this bingo pattern\"");
            app.Send("ValidateBingoClaim {\"ExcludedForRound\":true}");
            app.WaitScreen("-- tooltip \"You are excluded from this bingo round\"");
            // An empty Cells list is a false bingo. The sparkle plays, but with sound effects
            // switched off no sound line is logged.
            app.Send("ValidateBingoClaim {\"Cells\":[]}");
            Assert.DoesNotContain("log: sound", app.WaitScreen("animation heavy_sparkle playing"));
            // a claim made as the connection falls fails; once back, the claim can be made again
            app.Do("tap tb_a1");
            app.Server.Dispose();
            app.WaitScreen("playerName TextView \"Disconnected\"");
            // The click is performed in code because a tap through the device is refused while the
            // window is dimmed; this reaches the claim while the connection is down.
            UiThread.Invoke(() => Device.Current.TopActivity.FindViewById(Resource.Id.BingoClaimButton).PerformClick());
            app.Server.Start();
            app.WaitScreen("playerName TextView \"Bob\"");
            // Once the player name is back, a fresh tap must reach the server as a ClaimBingo.
            app.Do("tap BingoClaimButton");
            app.Server.WaitFor("<- ClaimBingo ");
        }

        static AppSession BingoSession(bool soundsOff = false)
        {
            // A fixed folder under the temp path is used, so every call rewrites the same
            // card.json.
            var files = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vb-bingo-files")).FullName;
            var png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";
            var cells = Enumerable.Range(0, 25).Select(i => new JObject
            {
                ["Id"] = $"00000000-0000-0000-0000-{i:D12}", ["Index"] = i,
                ["Type"] = i == 12 ? 5 : i == 1 ? 4 : i == 2 ? 0 : 1, ["DisplayText"] = i == 0 ? "Paris" : "W" + i, ["Image"] = i == 1 ? png : null
            });
            File.WriteAllText(Path.Combine(files, "card.json"), new JObject { ["CardType"] = 0, ["Cells"] = new JArray(cells) }.ToString());
            var app = new AppSession(new QuizServerOptions { Files = files });
            // Sound effects start switched on, as the settings test expects, so one tap in
            // settings turns them off before joining.
            if (soundsOff)
            {
                app.Do("menu nav_settings");
                app.Do("tap CheckBoxSoundEffects");
                app.Do("back");
            }
            app.JoinByPin();
            app.Send("LoadBingoCard {\"Patterns\":[1],\"CardUrl\":\"card.json\",\"PatternIndex\":0,\"ConfirmClaim\":false}");
            // The caller owns the returned session and disposes it with using.
            return app;
        }
    }
}
