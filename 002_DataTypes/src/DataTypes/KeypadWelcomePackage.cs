/*
 * Bundles the data for a keypad: branding, a token, the assigned keypad number, the current
 * question, hidden answers as integers, chat support, bingo card URL, patterns, pattern index and
 * claim flag, settings and a wager.
 */
using CYTEVIO.DataTypes.Bingo;

namespace CYTEVIO.DataTypes
{
    public class KeypadWelcomePackage
    {
        public DeviceBranding Branding { get; set; }

        public string Token { get; set; }

        public int AssignedKeypad { get; set; }

        public QuestionSummary CurrentQuestion { get; set; }

        public int[] HiddenAnswers { get; set; }

        public bool SupportsChat { get; set; }

        public string BingoCardUrl { get; set; }

        public BingoCard.BingoPattern[] BingoPatterns { get; set; }

        public int BingoPatternIndex { get; set; }

        public bool ConfirmBingoClaim { get; set; }

        public KeypadSettings Settings { get; set; }

        public Wager Wager { get; set; }
    }
}
