/*
 * Carries a keypad number together with the card cells it submits.
 */
namespace CYTEVIO.DataTypes.Bingo
{
    public class BingoClaim
    {
        public int Keypad { get; set; }

        public BingoCell[] Cells { get; set; }
    }
}
