/*
 * Exercises the shared client library directly, with no app or server. Each fact feeds one helper
 * hand-picked inputs and checks its outputs, often as a round trip: encode then decode, combine
 * then parse, save then restore, to string and back. Two bingo tests use the file system. One
 * stores and restores card state, and the other points TMPDIR at a folder it owns and deletes it
 * in finally.
 */
using System;
using System.IO;
using System.Linq;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Bingo;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using CYTEVIO.DataTypes.Bingo;
using Newtonsoft.Json;
using Xunit;
using static CYTEVIO.Client.Shared.KeypadProtocol;

namespace VirtualBuzzer.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void S1_PinCode_checks_and_carries_the_server_code()
        {
            Assert.False(PinCode.IsValid("1234"));
            Assert.False(PinCode.IsValid("12a45"));
            Assert.True(PinCode.IsValid("12345"));
            // Encoding base PIN 18345 with server code 5 is expected to give 18335, and Decode
            // reads the 5 back from it.
            var pin = PinCode.Encode(18345, 5);
            Assert.Equal("18335", pin);
            Assert.Equal(5, PinCode.Decode(pin));
            Assert.Equal(0, PinCode.Decode(PinCode.Encode(12345, 0)));
            // Server code 1 maps to an https address; code 8 maps to none.
            Assert.StartsWith("https://", PinCode.UrlFromServerCode(1));
            Assert.Null(PinCode.UrlFromServerCode(8));
            // A four-digit base PIN is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => PinCode.Encode(9999, 1));
        }

        [Fact]
        public void S2_QrCodeParser_parses_what_Combine_makes()
        {
            Assert.True(QrCodeParser.Parse(QrCodeParser.Combine("CYTEVIO42", "Quiz_night"), out var token, out var name));
            Assert.Equal("CYTEVIO42", token);
            Assert.Equal("Quiz_night", name);
            // Parsing fails for text with another prefix, and for the token alone without a name.
            Assert.False(QrCodeParser.Parse("OTHER_x", out _, out _));
            Assert.False(QrCodeParser.Parse("CYTEVIO42", out _, out _));
        }

        [Fact]
        public void S3_DisplayableAnswers_letters_and_ordered_places()
        {
            var question = new Question
            {
                Answers = new[] { new Answer { Text = "Paris" }, new Answer { Text = "Rome" }, new Answer { Text = "Oslo" } },
                CorrectAnswersMode = Question.CorrectAnswersModeEnum.Ordered,
                CorrectAnswer = "cab"
            };
            // CorrectAnswer cab gives the order c, a, b. So Oslo (C) is first, Paris (A) second
            // and Rome (B) third, which gives the suffixes 2, 3 and 1 in answer order.
            Assert.Equal(new[] { "(A) Paris - 2", "(B) Rome - 3", "(C) Oslo - 1" }, question.DisplayableAnswers);
            // With no answers listed, only the correct answer itself is displayed.
            Assert.Equal(new[] { "42" }, new Question { CorrectAnswer = "42" }.DisplayableAnswers);
        }

        [Fact]
        public void ColorHelper_saturation_keeps_the_hue()
        {
            foreach (var color in new[] { UniColor.FromRgba(0, 200, 0, 255), UniColor.FromRgba(0, 0, 200, 255), UniColor.FromRgba(200, 0, 100, 255) })
            {
                // Each colour has a zero channel and so is already fully saturated, which means
                // setting saturation 1 must return it unchanged.
                Assert.Equal(color, ColorHelper.SetSaturation(color, 1));
            }
        }

        [Fact]
        public void NumberPad_builds_a_number()
        {
            var pad = new NumberPad(4);
            // Expected trace: the two leading zeros add nothing, 1 and 2 give 12, only the first
            // dot counts, 5 gives 12.5, the sign gives -12.5, and the final 7 is not taken under
            // the limit of 4 passed to the constructor.
            foreach (var op in new[] { NumberPad.Operator.Opr0, NumberPad.Operator.Opr0, NumberPad.Operator.Opr1, NumberPad.Operator.Opr2, NumberPad.Operator.OprDot, NumberPad.Operator.OprDot, NumberPad.Operator.Opr5, NumberPad.Operator.OprSign, NumberPad.Operator.Opr7 })
            {
                pad.Execute(op);
            }
            Assert.Equal("-12.5", pad.Value);
            pad.Execute(NumberPad.Operator.OprBsp);
            // Backspace removes the last character and leaves the trailing dot in place.
            Assert.Equal("-12.", pad.Value);
            pad.Execute(NumberPad.Operator.OprClr);
            Assert.Equal(string.Empty, pad.Value);
        }

        [Fact]
        public void Ordinal_suffixes()
        {
            // Even though 11, 12, 13 and 112 end in 1, 2 or 3, they take th, and 0 gets no suffix
            // at all.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st", "112th", "0" }, new[] { 1, 2, 3, 4, 11, 12, 13, 21, 112, 0 }.Select(Ordinal.ToString));
        }

        [Fact]
        public void KeypadKey_round_trips_through_its_wire_string()
        {
            foreach (var key in new[] { KeypadKey.KeyA, KeypadKey.KeyC, KeypadKey.KeyF, KeypadKey.KeyFF })
            {
                // The string is lower-cased before it is parsed, so parsing must ignore case.
                Assert.Equal(key, KeypadKeyFromString(KeypadKeyToString(key).ToLower()));
            }
            Assert.Throws<ArgumentException>(() => KeypadKeyFromString("G"));
            // G names no key, and KeyAll has no wire string, so both throw.
            Assert.Throws<ArgumentException>(() => KeypadKeyToString(KeypadKey.KeyAll));
        }

        [Fact]
        public void Bingo_card_loads_and_its_state_is_kept_for_that_card_only()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(new BingoCard { Cells = Enumerable.Range(0, 25).Select(i => new BingoCell { Id = Guid.NewGuid(), Index = i, DisplayText = "Cell " + i }).ToArray() }));
            var card = BingoLoader.Load(file);
            Assert.Equal("Cell 24", card.Cells[24].DisplayText);

            card.Cells[3].State = BingoCell.CellState.Selected;
            // Saved state must win over the change made afterwards when it is restored.
            CardStorage.SaveState(card);
            card.Cells[3].State = BingoCell.CellState.Unselected;
            Assert.True(CardStorage.RestoreState(card));
            Assert.Equal(BingoCell.CellState.Selected, card.Cells[3].State);

            var other = BingoLoader.Load(file);
            // Giving one cell a new Id makes this a different card, so the saved state must not be
            // applied to it.
            other.Cells[0].Id = Guid.NewGuid();
            Assert.False(CardStorage.RestoreState(other));
            // The first card, which was restored once already, no longer finds any state either.
            Assert.False(CardStorage.RestoreState(card));
        }

        [Fact]
        public async System.Threading.Tasks.Task Bingo_card_that_cannot_be_read_leaves_no_temporary_file()
        {
            var files = Directory.CreateTempSubdirectory("vb-card").FullName;
            File.WriteAllText(Path.Combine(files, "card.json"), "not a card");
            var temp = Environment.GetEnvironmentVariable("TMPDIR");
            // Temporary files go to a folder owned by the test, so any file left over by the
            // failed read can be seen.
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(files, "temp")).FullName);
            try
            {
                // The Url is the folder's file URI, so the card is read from disk. Its content is
                // not JSON, and the call must throw exactly Exception.
                var protocol = new KeypadProtocol { Url = new Uri(files).AbsoluteUri };
                await Assert.ThrowsAsync<Exception>(() => protocol.GetBingoCard("card.json"));
                Assert.Empty(Directory.GetFiles(Path.Combine(files, "temp")));
            }
            finally
            {
                // Restored in finally, so later tests get the real temp folder even when an assert
                // fails.
                Environment.SetEnvironmentVariable("TMPDIR", temp);
                Directory.Delete(files, true);
            }
        }

        [Fact]
        public void Bingo_patterns_cover_the_card()
        {
            var lines = BingoCard.BingoCellsFromPattern(BingoCard.BingoPattern.OneLine);
            // The 12 lines are 5 rows, 5 columns and 2 diagonals; 0, 6, 12, 18, 24 is one of the
            // diagonals.
            Assert.Equal(12, lines.Length);
            Assert.Contains(lines, l => l.SequenceEqual(new[] { 0, 6, 12, 18, 24 }));
            Assert.Equal(25, BingoCard.BingoCellsFromPattern(BingoCard.BingoPattern.FullCard)[0].Length);
            var patterns = new[] { BingoCard.BingoPattern.FourCorners, BingoCard.BingoPattern.Custom };
            Assert.Equal(patterns, BingoCard.PatternsFromString(BingoCard.PatternsAsString(patterns)));
            // GetCustomPattern(1) returns the second custom pattern as its single line, 1 and 2.
            Assert.Equal(new[] { 1, 2 }, new BingoCard { CustomPatterns = new[] { new[] { 0 }, new[] { 1, 2 } } }.GetCustomPattern(1)[0]);
        }
    }
}
