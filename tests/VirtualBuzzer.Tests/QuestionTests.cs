/*
 * UI tests that drive one app session against a quiz server, sending server commands and tapping,
 * typing or pressing keys, then polling text dumps of the screen for expected lines. Join starts a
 * session and waits until the player name shows. Ask loads a question and waits for the keypad's
 * Ack before beginning it, and Reveal sends the result. Until polls the dump until it holds every
 * expected fragment. Files writes small PNGs and an optional branding file into a temp folder that
 * the server serves through QuizServerOptions.Files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SkiaSharp;
using VirtualBuzzer.Stubs;
using Xunit;

namespace VirtualBuzzer.Tests
{
    public class QuestionTests
    {
        /// <summary>
        /// Creates a fresh temp folder holding `pictures` 4x4 PNGs named p0.png, p1.png and so on,
        /// each filled with red channel 40*i (p0 0, p1 40, p5 200), so screens show them as "bitmap
        /// 4x4". branding.json is written only when branding text is given.
        /// </summary>
        static string Files(int pictures, string branding = null)
        {
            var dir = Directory.CreateTempSubdirectory("vb-files").FullName;
            for (var i = 0; i < pictures; i++)
            {
                using var bitmap = new SKBitmap(4, 4);
                bitmap.Erase(new SKColor((byte)(40 * i), 100, 200));
                using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                File.WriteAllBytes(Path.Combine(dir, $"p{i}.png"), data.ToArray());
            }
            if (branding != null)
            {
                File.WriteAllText(Path.Combine(dir, "branding.json"), branding);
            }
            return dir;
        }

        /// <summary>
        /// Options may be null, in which case AppSession gets null. Waiting for the name line means
        /// the join has finished before any question is sent. Callers own the returned session and
        /// dispose it with using.
        /// </summary>
        static AppSession Join(QuizServerOptions options = null)
        {
            var app = new AppSession(options);
            app.JoinByPin("Bob");
            Until(app, "playerName TextView \"Bob\"");
            return app;
        }

        static string Ask(AppSession app, string json, bool begin = true, int keypad = 1)
        {
            // A fresh id per question lets the Ack and later commands be matched to this question
            // only.
            var id = Guid.NewGuid().ToString();
            // The fixed "n":2,"tq":5 appear as "2/5" and "ct":20 as the first countdown value in
            // the G2 test. The extra json is spliced in after a comma, so it must be bare
            // key/value pairs with no braces.
            app.Send($"LoadQuestion {{\"id\":\"{id}\",\"n\":2,\"tq\":5,\"ct\":20,{json}}}");
            // BeginQuestion is held back until the keypad has acknowledged the load. The keypad
            // number in the Ack must match the session's current number, which is why G1 passes 7
            // after renumbering the keypad.
            app.Server.WaitFor($"<- Ack 12345 {keypad} {id}");
            if (begin)
            {
                app.Send($"BeginQuestion \"{id}\"");
            }
            return id;
        }

        /// <summary>
        /// fields goes into "cf" as a string, empty by default. G7 passes "0" to mark only the
        /// first typed answer green.
        /// </summary>
        static void Reveal(AppSession app, string id, string answer, bool correct, string fields = "") =>
            app.Send($"RevealAnswer {{\"id\":\"{id}\",\"a\":\"{answer}\",\"cf\":\"{fields}\",\"c\":{(correct ? "true" : "false")},\"et\":3}}");

        // Waits until one screen dump holds every text given; returns that dump.
        static string Until(AppSession app, params string[] texts)
        {
            // Polls every 50 ms for up to 8 s, then fails and includes the last dump to show what
            // was on screen.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var screen = app.Screen();
                // Matching is by substring, so a fragment ending in "\n" pins the end of a line.
                // For example "Button \"1\"\n" matches only while no attribute such as "disabled"
                // follows the label.
                if (Array.TrueForAll(texts, screen.Contains))
                {
                    return screen;
                }
                if (watch.ElapsedMilliseconds > 8000)
                {
                    throw new Xunit.Sdk.XunitException("screen never showed " + string.Join(", ", texts) + ":\n" + screen);
                }
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void G1_header_waiting_screen_and_branding()
        {
            // Branding colours become hex in the dump: R200,G0,B0 shows as #C80000 and
            // R255,G255,B0 as #FFFF00.
            var files = Files(1, "{\"HeaderBackgroundColor\":{\"R\":200,\"G\":0,\"B\":0,\"A\":255},\"HeaderTextColor\":{\"R\":255,\"G\":255,\"B\":0,\"A\":255},\"WelcomeImageUrl\":\"p0.png\"}");
            using var app = Join(new QuizServerOptions { Files = files, Branding = Path.Combine(files, "branding.json") });
            Until(app, "playerNumber TextView \"1\" color #FFFF00 background #C80000", "welcomeImageView ImageView image bitmap 4x4");

            // Renumbering the keypad changes the shown number and joins name and group as "Alice -
            // Red".
            app.Send("UpdateKeypad {\"Name\":\"Alice\",\"Keypad\":7,\"Group\":\"Red\"}");
            Until(app, "playerNumber TextView \"7\"", "playerName TextView \"Alice - Red\"");

            Ask(app, "\"it\":8,\"qt\":\"Welcome all\"", keypad: 7);
            // The welcome image is hidden while a question is shown, and RestartQuiz brings it
            // back.
            Assert.DoesNotContain("welcomeImageView", Until(app, "questionCentered TextView \"Welcome all\""));
            app.Send("RestartQuiz");
            Until(app, "welcomeImageView ImageView image bitmap 4x4");
        }

        [Fact]
        public void G1_a_welcome_image_that_cannot_be_loaded_leaves_the_keypad_text()
        {
            // No pictures are written, so missing.png cannot load and the plain waiting text stays
            // without an image view.
            var files = Files(0, "{\"WelcomeImageUrl\":\"missing.png\"}");
            using var app = Join(new QuizServerOptions { Files = files, Branding = Path.Combine(files, "branding.json") });
            Assert.DoesNotContain("welcomeImageView", Until(app, "questionCentered TextView \"Waiting for the quiz to start\""));
        }

        [Fact]
        public void G2_question_flow_from_loading_to_the_end()
        {
            using var app = Join();
            Until(app, "questionCentered TextView \"Waiting for the quiz to start\"");
            // Loading without beginning shows only the "Preparing" HUD built from "n" and "tq".
            var id = Ask(app, "\"it\":5,\"qt\":\"How many?\",\"pt\":10,\"ims\":true", begin: false);
            Until(app, "-- hud \"Preparing question 2/5…\"");

            app.Send($"BeginQuestion \"{id}\"");
            Until(app, "question TextView \"How many?\"", "questionNumbers TextView \"2/5\"", "questionPoints TextView \"10\"", "countdown TextView \"20\"", "numpad_1 Button \"1\" disabled");
            // Even after more than a second the numpad stays disabled, because nothing has enabled
            // it yet. The CountdownTick below is what enables it.
            Thread.Sleep(1200);
            Assert.Contains("numpad_1 Button \"1\" disabled", app.Screen());

            // The tick sets both countdown and points (15 and 8), and the trailing "\n" shows the
            // numpad is no longer disabled.
            app.Send("CountdownTick {\"t\":15,\"p\":8}");
            Until(app, "countdown TextView \"15\"", "questionPoints TextView \"8\"", "numpad_1 Button \"1\"\n");
            // Reaching 14 with no further tick shows the countdown runs down locally from the last
            // tick.
            Until(app, "countdown TextView \"14\"");

            app.Send($"PauseQuestion \"{id}\"");
            Until(app, "countdown TextView \"PAUSED\"", "-- hud \"Paused...\"");
            app.Send($"ContinueQuestion \"{id}\"");
            // After ContinueQuestion the countdown shows a number starting with 1 again (14, 13
            // and so on), and the pause HUD is gone.
            Assert.DoesNotContain("-- hud", Until(app, "countdown TextView \"1"));

            app.Send($"EndQuestion \"{id}\"");
            Until(app, "numpad_1 Button \"1\" disabled", "numpad_submit Button \"Submit\" disabled");
        }

        [Fact]
        public void G3_buzzer_lockout_and_right_or_wrong()
        {
            using var app = Join(new QuizServerOptions { Files = Files(1) });
            var id = Ask(app, "\"it\":3,\"qt\":\"Who?\"");
            // The trailing "\n" matches only ic_btn_buzzer3 itself, not a longer image name.
            Until(app, "buzzer_image ImageView image ic_btn_buzzer3\n");
            app.Do("tap buzzer_image");
            app.Server.WaitFor("<- Buzz 1 A");

            // Lockout with 1 swaps to ic_btn_buzzer5 and plays the pulse animation, ResumeLockout
            // true restores ic_btn_buzzer3, and Lockout with 2 shows the plain ic_btn_buzzer.
            app.Send($"Lockout \"{id}\" 1");
            Until(app, "buzzer_image ImageView image ic_btn_buzzer5", "animation_view LottieAnimationView animation pulse_animation playing");
            app.Send($"ResumeLockout \"{id}\" true");
            Until(app, "buzzer_image ImageView image ic_btn_buzzer3\n");
            app.Send($"Lockout \"{id}\" 2");
            Until(app, "buzzer_image ImageView image ic_btn_buzzer\n");
            app.Send($"WrongAnswer \"{id}\"");
            Until(app, "wrong ImageView");

            // Adding one picture to the same question type adds the effect view while keeping the
            // buzzer.
            id = Ask(app, "\"it\":3,\"qt\":\"Whose face?\",\"pu\":[\"p0.png\"]");
            Until(app, "effect_view ImageEffectView", "buzzer_image ImageView image ic_btn_buzzer3\n");
            app.Send($"RightAnswer \"{id}\"");
            Assert.DoesNotContain("wrong ImageView", Until(app, "right ImageView"));
        }

        [Fact]
        public void G4_multiple_choice_tap_revise_hide_and_reveal()
        {
            using var app = Join();
            var id = Ask(app, "\"it\":4,\"qt\":\"Capital?\",\"a\":[\"Rome\",\"Paris\",\"Oslo\",\"Bern\"],\"cra\":true");
            Until(app, "answer_button_two Button \"Paris\"\n");
            // Answers map to letters by position, so the second button, Paris, buzzes B.
            app.Do("tap \"Paris\"");
            app.Server.WaitFor("<- Buzz 1 B");
            // After the tap the other answers fade to alpha 0.3 while the chosen one keeps its
            // plain line.
            Assert.Contains("answer_button_two Button \"Paris\"\n", Until(app, "answer_button_one Button \"Rome\" alpha 0.3\n"));

            // The second line of the reply to a tap is "ok" here, and the new Buzz C shows the
            // answer can still be changed.
            Assert.Equal("ok", app.Do("tap \"Oslo\"").Split('\n')[1]);
            app.Server.WaitFor("<- Buzz 1 C");
            // HideAnswers takes zero-based indexes, so [0] hides Rome.
            app.Send($"HideAnswers \"{id}\" [0]");
            Until(app, "answer_button_one Button \"Rome\" disabled transparent");

            Reveal(app, id, "B", false);
            // Revealing B marks Paris right and the last choice, Oslo, wrong. Bern, which was
            // never chosen, stays disabled.
            Until(app, "answer_state_two ImageView image mark_right", "answer_state_three ImageView image mark_wrong", "answer_button_four Button \"Bern\" disabled");
        }

        [Fact]
        public void G4_G6_answer_and_picture_counts_choose_their_screens()
        {
            using var app = Join(new QuizServerOptions { Files = Files(6) });
            // For each count the last button must show and the next one must not. The count == 6
            // check keeps buttons[count] inside the array.
            string[] buttons = ["one", "two", "three", "four", "five", "six"];
            foreach (var count in new[] { 2, 3, 5, 6 })
            {
                Ask(app, $"\"it\":4,\"qt\":\"{count} answers\",\"a\":[{string.Join(",", buttons[..count].Select(b => $"\"{b}\""))}]");
                var screen = Until(app, $"question TextView \"{count} answers\"", $"answer_button_{buttons[count - 1]} Button \"{buttons[count - 1]}\"");
                Assert.DoesNotContain("effect_view", screen);
                Assert.True(count == 6 || !screen.Contains($"answer_button_{buttons[count]}"));
            }
            // Canvas letters in the order pictures fill them: the 1st picture uses A, the 2nd F,
            // the 3rd E and so on. With 3 pictures, E must show and B must not.
            string[] canvases = ["A", "F", "E", "B", "C", "D"];
            foreach (var count in new[] { 2, 3, 6 })
            {
                Ask(app, $"\"it\":4,\"qt\":\"{count} pictures\",\"pu\":[{string.Join(",", Enumerable.Range(0, count).Select(i => $"\"p{i}.png\""))}]");
                var screen = Until(app, $"question TextView \"{count} pictures\"", $"optImageCanvas{canvases[count - 1]} ImageView image bitmap 4x4");
                Assert.True(count == 6 || !screen.Contains($"optImageCanvas{canvases[count]} "));
            }
            // Five pictures together with five answers switch to the effect view with answer
            // buttons instead of picture canvases.
            Ask(app, "\"it\":4,\"qt\":\"5 pictures\",\"pu\":[\"p0.png\",\"p1.png\",\"p2.png\",\"p3.png\",\"p4.png\"],\"a\":[\"a\",\"b\",\"c\",\"d\",\"e\"]");
            Assert.DoesNotContain("optImageCanvas", Until(app, "question TextView \"5 pictures\"", "effect_view ImageEffectView", "answer_button_five Button \"e\""));
        }

        [Fact]
        public void G5_ordered_and_multi_response()
        {
            using var app = Join();
            var id = Ask(app, "\"it\":4,\"qt\":\"Order?\",\"a\":[\"X\",\"Y\",\"Z\"],\"io\":true");
            Until(app, "answer_button_three Button \"Z\"\n");
            app.Do("tap \"Z\"");
            app.Do("tap \"X\"");
            // Taps number the answers in tap order, Z first and X second. Submit stays disabled
            // while one of the three is still unordered.
            Until(app, "answer_order_three TextView \"1\"", "answer_order_one TextView \"2\"", "SubmitButton Button \"Submit\" disabled");
            app.Do("tap ClearButton");
            // Clear keeps the order labels but makes them transparent, then disables itself until
            // something is tapped again.
            Until(app, "answer_order_three TextView \"1\" transparent", "ClearButton Button \"Clear\" disabled");
            foreach (var answer in new[] { "Z", "X", "Y" })
            {
                app.Do($"tap \"{answer}\"");
            }
            app.Do("tap SubmitButton");
            // The sent text lists answer letters in tapped order: Z, X, Y gives C, A, B.
            app.Server.WaitFor("<- BuzzWithText 1 CAB");
            Reveal(app, id, "ABC", false);
            // Revealing ABC shows the correct position beside each answer.
            Until(app, "answer_correct_order_one TextView \"1\"", "answer_correct_order_two TextView \"2\"", "answer_correct_order_three TextView \"3\"");

            id = Ask(app, "\"it\":4,\"qt\":\"Which two?\",\"a\":[\"X\",\"Y\",\"Z\"],\"imr\":true,\"ca\":2,\"cra\":true");
            Until(app, "answer_button_three Button \"Z\"\n");
            app.Do("tap \"X\"");
            app.Do("tap \"Y\"");
            app.Do("tap SubmitButton");
            app.Server.WaitFor("<- BuzzWithText 1 AB");
            Thread.Sleep(500); // the answer counts as sent once the server has answered the call
            app.Do("tap ClearButton");
            app.Do("tap \"X\"");
            app.Do("tap \"Z\"");
            // With "ca":2, once two are checked the third answer is disabled. Clear then
            // re-tapping replaces Y with Z, so the resend is AC.
            Until(app, "answer_state_one ImageView image checkmark\n", "answer_state_three ImageView image checkmark\n", "answer_button_two Button \"Y\" disabled");
            app.Do("tap SubmitButton");
            app.Server.WaitFor("<- BuzzWithText 1 AC");
            Reveal(app, id, "AB", false);
            // Each answer in AB is marked right, and Z, which was chosen but not in AB, is marked
            // wrong.
            Until(app, "answer_state_one ImageView image mark_right", "answer_state_two ImageView image mark_right", "answer_state_three ImageView image mark_wrong");
        }

        [Fact]
        public void G6_tap_a_picture_answer()
        {
            using var app = Join(new QuizServerOptions { Files = Files(4) });
            Ask(app, "\"it\":4,\"qt\":\"Which flag?\",\"pu\":[\"p0.png\",\"p1.png\",\"p2.png\",\"p3.png\"]");
            // Per the canvas order above, F holds the second picture, so tapping it buzzes B.
            Until(app, "optImageCanvasF ImageView image bitmap 4x4\n");
            app.Do("tap optImageCanvasF");
            app.Server.WaitFor("<- Buzz 1 B");
            // After answering, the other picture canvases are disabled.
            Until(app, "optImageCanvasA ImageView image bitmap 4x4 disabled");
        }

        [Fact]
        public void G7_number_letter_and_full_answer()
        {
            using var app = Join();
            Ask(app, "\"it\":5,\"qt\":\"How cold?\"");
            Until(app, "numpad_1 Button \"1\"\n");
            // Trace: 7, clear empties it, 1 2 3 gives 123, backspace gives 12, sign gives -12, dot
            // gives -12., and 5 gives -12.5.
            foreach (var key in new[] { "7", "clear", "1", "2", "3", "backspace", "sign", "dot", "5" })
            {
                app.Do("tap numpad_" + key);
            }
            Until(app, "numeric_value TextView \"-12.5\"");
            app.Do("tap numpad_submit");
            app.Server.WaitFor("<- BuzzWithText 1 -12.5");

            Ask(app, "\"it\":6,\"qt\":\"First letter?\"");
            Until(app, "letter_q Button \"Q\"\n");
            app.Do("tap letter_q");
            app.Server.WaitFor("<- BuzzWithText 1 Q");

            // With "ca":2 there are two fields hinted "Answer 1" and "Answer 2", and their texts
            // are sent joined by "|".
            var id = Ask(app, "\"it\":7,\"qt\":\"Two capitals?\",\"ca\":2");
            Until(app, "EditText \"\" hint \"Answer 2\"");
            app.Do("type \"Answer 1\" Paris");
            app.Do("type \"Answer 2\" Rome");
            app.Do("tap fullanswer_submit");
            app.Server.WaitFor("<- BuzzWithText 1 Paris|Rome");
            Reveal(app, id, "Paris|Oslo", false, "0");
            // With "cf" "0", the first typed answer shows green #7DC242 and the second red #E8232F
            // struck through.
            Until(app, "EditText \"Paris\" disabled color #7DC242\n", "EditText \"Rome\" disabled color #E8232F struck\n");

            Ask(app, "\"it\":7,\"qt\":\"Two capitals?\",\"ca\":2");
            Until(app, "EditText \"\" hint \"Answer 2\"");
            app.Do("type \"Answer 2\" Rome");
            app.Do("tap fullanswer_submit");
            // An empty first field keeps its slot, so the text starts with "|".
            app.Server.WaitFor("<- BuzzWithText 1 |Rome");
        }

        [Fact]
        public void G7_a_single_answer_field_shows_the_answer_in_a_tooltip()
        {
            using var app = Join();
            var id = Ask(app, "\"it\":7,\"qt\":\"Capital?\"");
            Until(app, "EditText \"\" hint \"Answer\"");
            // The misspelling makes the answer differ from "Paris", which then appears in the
            // tooltip after the reveal.
            app.Do("type \"Answer\" Pariss");
            app.Do("tap fullanswer_submit");
            app.Server.WaitFor("<- BuzzWithText 1 Pariss");
            Reveal(app, id, "Paris", false);
            Until(app, "-- tooltip \"Paris\"");
        }

        [Fact]
        public void G8_picture_with_an_effect_taps_to_answer_and_reveals()
        {
            using var app = Join(new QuizServerOptions { Files = Files(1) });
            var id = Ask(app, "\"it\":4,\"qt\":\"Which city?\",\"pu\":[\"p0.png\"],\"a\":[\"Rome\",\"Paris\"],\"e\":1");
            // With "e":1 the picture starts under an effect and needs the tap-to-answer button
            // before the answers show.
            Until(app, "effect_view ImageEffectView", "tap_to_answer Button \"Tap to answer\"");
            app.Do("tap tap_to_answer");
            Assert.DoesNotContain("effect_view", Until(app, "answer_button_one Button \"Rome\"\n"));
            app.Do("tap \"Rome\"");
            app.Server.WaitFor("<- Buzz 1 A");
            Reveal(app, id, "B", false);
            Until(app, "answer_state_two ImageView image mark_right");
            // After the reveal the picture card shows with the text of the revealed answer B,
            // Paris.
            Until(app, "image_card_reveal ImageView image bitmap 4x4", "text_view_answer TextView \"Paris\"");
        }

        [Fact]
        public void G9_keypad_mode_sends_its_keys()
        {
            using var app = Join();
            Ask(app, "\"it\":10,\"qt\":\"Vote\"");
            // Keypad mode shows letter buttons A to F plus a hand button.
            Until(app, "keypad_button_a Button \"A\"", "keypad_button_f Button \"F\"", "keypad_hand ImageButton");
            app.Do("tap keypad_button_c");
            app.Server.WaitFor("<- Buzz 1 C");
            Thread.Sleep(300);
            app.Do("tap keypad_hand");
            // The hand button sends "FF" rather than a single letter.
            app.Server.WaitFor("<- Buzz 1 FF");
        }

        [Fact]
        public void G10_text_and_picture_banners()
        {
            using var app = Join(new QuizServerOptions { Files = Files(1) });
            Ask(app, "\"it\":8,\"qt\":\"Welcome all\"");
            var screen = Until(app, "questionCentered TextView \"Welcome all\"");
            // A text banner has no countdown.
            Assert.DoesNotContain("countdown", screen);
            Ask(app, "\"it\":8,\"qt\":\"\",\"pu\":[\"p0.png\"]");
            // An empty question text with one picture gives a fullscreen picture banner without
            // the centered text.
            Assert.DoesNotContain("questionCentered", Until(app, "content_fullscreen FrameLayout", "Img_Banner ImageView image bitmap 4x4"));
        }

        [Fact]
        public void G22_hardware_keys_answer_submit_clear_and_buzz()
        {
            using var app = Join();
            Ask(app, "\"it\":4,\"qt\":\"Yes or no?\",\"a\":[\"Yes\",\"No\"]");
            Until(app, "answer_button_two Button \"No\"\n");
            // Number keys choose answers by position, so Num2 buzzes B.
            app.Do("key Num2");
            app.Server.WaitFor("<- Buzz 1 B");

            Ask(app, "\"it\":4,\"qt\":\"Order?\",\"a\":[\"X\",\"Y\",\"Z\"],\"io\":true");
            Until(app, "answer_button_three Button \"Z\"\n");
            app.Do("key Num1");
            // Del clears the order started by Num1, as the disabled Clear button shows.
            app.Do("key Del");
            Until(app, "ClearButton Button \"Clear\" disabled");
            // Num3, Num1, Num2 order Z, X, Y, and Enter submits, giving CAB as with taps.
            foreach (var key in new[] { "Num3", "Num1", "Num2", "Enter" })
            {
                app.Do("key " + key);
            }
            app.Server.WaitFor("<- BuzzWithText 1 CAB");

            Ask(app, "\"it\":3,\"qt\":\"Buzz!\"");
            Until(app, "buzzer_image ImageView image ic_btn_buzzer3\n");
            // On a buzzer question, Space buzzes A.
            app.Do("key Space");
            app.Server.WaitFor("<- Buzz 1 A");
        }
    }
}
