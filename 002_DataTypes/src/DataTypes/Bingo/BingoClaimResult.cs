/*
 * Outcome flags for a claim, with cells given as int indexes instead of BingoCell objects.
 */
namespace CYTEVIO.DataTypes.Bingo
{
    public class BingoClaimResult
    {
        public bool LockedOut { get; set; }

        public bool ExcludedForPattern { get; set; }

        public bool ExcludedForRound { get; set; }

        public int[] Cells { get; set; }
    }
}
