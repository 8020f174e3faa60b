/*
 * Points to a bingo card URL and gives its patterns, a pattern index and a confirm-claim flag.
 */
using CYTEVIO.DataTypes.Bingo;

namespace CYTEVIO.DataTypes
{
    public class LoadBingoCardRequest
    {
        public BingoCard.BingoPattern[] Patterns { get; set; }

        public string CardUrl { get; set; }

        public int PatternIndex { get; set; }

        public bool ConfirmClaim { get; set; }
    }
}
