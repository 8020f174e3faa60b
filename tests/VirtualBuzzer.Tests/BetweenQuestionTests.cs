/*
 * Checks what the app shows around questions: scores, leaderboards, response charts, promotion
 * pictures, host messages, bonus points and agree-or-disagree votes. Each test joins one player
 * through an AppSession and pushes hub calls with Send in the server's command form, a method name
 * followed by JSON arguments. It then waits for texts in the screen dumps, or waits through
 * WaitGone for a text to vanish. Joined(true) first loads and begins question Q, so that test
 * starts on a running question.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SkiaSharp;
using Xunit;

namespace VirtualBuzzer.Tests
{
    public class BetweenQuestionTests
    {
        /// <summary>
        /// The identity of the question that Joined loads; bonus-point and agree-or-disagree calls
        /// carry it in their id field.
        /// </summary>
        const string Q = "11111111-1111-1111-1111-111111111111";

        static AppSession Joined(bool question)
        {
            var app = new AppSession();
            app.JoinByPin("Bob");
            if (question)
            {
                // The server also keeps this object as its current question; BeginQuestion then
                // starts it, and the wait holds until its text Who? is on screen.
                app.Send("LoadQuestion {\"n\":1,\"tq\":5,\"id\":\"" + Q + "\",\"it\":3,\"qt\":\"Who?\",\"pt\":10,\"ct\":20}");
                app.Send("BeginQuestion \"" + Q + "\"");
                app.WaitScreen("question TextView \"Who?\"");
            }
            return app;
        }

        /// <summary>
        /// Polls every 100 ms until the latest dump lacks the text, and fails once 5 s have passed;
        /// unlike WaitScreen it judges each dump alone, because absence only counts in the newest
        /// one.
        /// </summary>
        static string WaitGone(AppSession app, string text)
        {
            var watch = Stopwatch.StartNew();
            string screen;
            while ((screen = app.Screen()).Contains(text))
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "still shown: " + text + "\n" + screen);
                Thread.Sleep(100);
            }
            return screen;
        }

        [Fact]
        public void G11_scores_show_rank_score_and_teams_then_hide_to_the_waiting_screen()
        {
            using var app = Joined(false);
            // Rank, score and team count go as three separate arguments: rank 3 shows as 3rd, and
            // 7 as 7 teams playing.
            app.Send("ShowScores 3 120 7");
            app.WaitScreen("rank_value TextView \"3rd\"", "score_value TextView \"120\"", "\"7 teams playing\"");
            app.Send("HideIntermediateScore");
            app.WaitScreen("\"Waiting for the quiz to start\"");
        }

        [Fact]
        public void G12_leaderboard_announcement_rank_and_overview()
        {
            using var app = Joined(false);
            app.Send("AnnounceLeaderboard");
            app.WaitScreen("TextView \"Leaderboard\"");
            app.Send("ShowLeaderboardRank {\"n\":\"Bob\",\"s\":500,\"k\":1,\"r\":1}");
            app.WaitScreen("image gold_medal", "text_view_your_rank TextView \"1st place\"", "text_view_your_name TextView \"Bob\"", "text_view_your_score TextView \"500\"");
            app.Send("ShowLeaderboard {\"TopEntries\":[{\"n\":\"Bob\",\"s\":500,\"k\":1,\"r\":1},{\"n\":\"Ann\",\"s\":300,\"k\":2,\"r\":2},{\"n\":\"Cy\",\"s\":200,\"k\":3,\"r\":3}],\"YourEntry\":{\"n\":\"Bob\",\"s\":500,\"k\":1,\"r\":1}}");
            app.WaitScreen("text_view_your_rank TextView \"1\"", "text_view_your_score TextView \"500\"",
                "text_view_player_name1 TextView \"Bob\"", "text_view_player_score2 TextView \"300\"", "text_view_player_name3 TextView \"Cy\"");
        }

        [Fact]
        public void G13_response_chart_grows_to_the_counts_then_hides_back_to_the_question()
        {
            using var app = Joined(true);
            // With Labels null the bars are named by letter from their positions; the second
            // chart, with seven counts, checks that the letters run on to G.
            app.Send("ShowResponseChart {\"ResponseCountPerAnswer\":[3,1],\"Labels\":null}");
            app.WaitScreen("chart A 3, B 1");
            app.Send("ShowResponseChart {\"ResponseCountPerAnswer\":[1,1,1,1,1,1,2]}");
            app.WaitScreen("chart A 1, B 1, C 1, D 1, E 1, F 1, G 2");
            app.Send("HideResponseChart");
            WaitGone(app, "chart_view");
            app.WaitScreen("question TextView \"Who?\"", "buzzer_image");
        }

        [Fact]
        public void G14_promotion_picture_full_screen_on_its_palette_colour()
        {
            using var app = Joined(false);
            using var bitmap = new SKBitmap(8, 8);
            bitmap.Erase(new SKColor(20, 40, 140));
            // An 8x8 PNG in one colour, sent base64 in the id field; the expected #142C8C differs
            // from the fill, #14288C, in its green part, so the check pins the colour the app
            // derives from the picture.
            var png = Convert.ToBase64String(SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            app.Send("LoadPromotion {\"id\":\"" + png + "\",\"dt\":10}");
            app.Send("ShowPromotion");
            app.WaitScreen("content_fullscreen", "promotionImage ImageView image bitmap 8x8 background #142C8C");
        }

        [Fact]
        public void G15_messages_toast_for_their_time_wiggle_and_confirm()
        {
            using var app = Joined(false);
            // With p 0 the message is a plain toast; with p 5 the wiggle animation also plays;
            // with c true it becomes a dialog titled by i that waits for OK. Here t 600 lets
            // WaitGone see the toast leave within its 5 s.
            app.Send("SendMessage {\"p\":0,\"m\":\"Hello all\",\"t\":600}");
            app.WaitScreen("-- hud \"Hello all\"");
            WaitGone(app, "Hello all");
            app.Send("SendMessage {\"p\":5,\"m\":\"Notice\",\"t\":600}");
            app.WaitScreen("animation wiggle playing", "-- hud \"Notice\"");
            app.Send("SendMessage {\"p\":0,\"m\":\"Read me\",\"i\":\"Host\",\"c\":true}");
            app.WaitScreen("alertTitle TextView \"Host\"", "message TextView \"Read me\"", "button1 Button \"OK\"");
            app.Do("dialog positive");
            WaitGone(app, "Read me");
        }

        [Fact]
        public void G16_bonus_points_animation_then_the_place_and_points()
        {
            using var app = Joined(true);
            // The id is the running question Q, so the flamewheel plays and the place and points
            // follow in the hud; the last test sends another id.
            app.Send("ShowBonusPoints {\"id\":\"" + Q + "\",\"k\":1,\"p\":50,\"r\":1}");
            app.WaitScreen("animation flamewheel playing");
            app.WaitScreen("-- hud \"You are first! 50 bonus points\"");
        }

        [Fact]
        public void G17_agree_or_disagree_dialog_answers_counts_down_and_skips_the_winner()
        {
            using var app = Joined(true);
            // to 5 starts the countdown at 5; wk 2 names keypad 2, and Bob joined first, so the
            // server gave him keypad 1 and he is asked to vote.
            app.Send("AgreeOrDisagree {\"id\":\"" + Q + "\",\"to\":5,\"t\":\"Fair?\",\"q\":\"Was Ann right?\",\"wk\":2}");
            app.WaitScreen("-- dialog", "agree_disagree_title TextView \"Fair?\"", "\"Was Ann right?\"", "agree_disagree_countdown TextView \"5\"");
            app.Do("tap agree_disagree_btn_disagree");
            // The server logs the vote as keypad 1, the question and false, and leaves the
            // player's token out of the line.
            app.Server.WaitFor("<- AgreeOrDisagree 1 " + Q + " false");
            WaitGone(app, "-- dialog");
            // With to 1 the dialog closes on its own when the countdown ends, with no answer
            // given.
            app.Send("AgreeOrDisagree {\"id\":\"" + Q + "\",\"to\":1,\"t\":\"Fair?\",\"q\":\"Again?\",\"wk\":2}");
            app.WaitScreen("\"Again?\"");
            WaitGone(app, "-- dialog");
            // wk 1 is Bob's own keypad, so no dialog may appear; WaitScreen joins every dump up to
            // the next toast, so a dialog shown at any point in that time fails the test.
            app.Send("AgreeOrDisagree {\"id\":\"" + Q + "\",\"to\":5,\"t\":\"Fair?\",\"q\":\"Me?\",\"wk\":1}");
            app.Send("SendMessage {\"p\":0,\"m\":\"next\",\"t\":2000}");
            Assert.DoesNotContain("-- dialog", app.WaitScreen("-- hud \"next\""));
        }

        [Fact]
        public void Scores_return_to_the_running_question_charts_use_labels_and_other_bonus_is_ignored()
        {
            using var app = Joined(true);
            // With a question running, hiding the scores goes back to that question instead of the
            // waiting screen.
            app.Send("ShowIntermediateScore 1 50 4 3");
            app.WaitScreen("rank_value TextView \"1st\"");
            app.Send("HideIntermediateScore");
            app.WaitScreen("question TextView \"Who?\"");
            app.Send("ShowResponseChart {\"ResponseCountPerAnswer\":[2,5],\"Labels\":[\"Rome\",\"Paris\"]}");
            app.WaitScreen("chart Rome 2, Paris 5");
            // A bonus for a question other than Q must be ignored: none of the dumps up to the
            // next toast may show flamewheel.
            app.Send("ShowBonusPoints {\"id\":\"22222222-2222-2222-2222-222222222222\",\"k\":1,\"p\":50,\"r\":1}");
            app.Send("SendMessage {\"p\":0,\"m\":\"next\",\"t\":2000}");
            Assert.DoesNotContain("flamewheel", app.WaitScreen("-- hud \"next\""));
        }
    }
}
