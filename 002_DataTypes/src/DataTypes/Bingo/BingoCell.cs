/*
 * Serializable state of one bingo card cell: its position, what it shows and whether it is marked.
 * Free is an alias of Center, and buzzed and answered alias Selected and SelectedOnce, so each
 * pair shares one numeric value.
 */
using System;

namespace CYTEVIO.DataTypes.Bingo
{
    [Serializable]
    public class BingoCell
    {
        public enum CellType
        {
            Blank = 0,
            BingoBingo = 1,
            PoolPool = 2,
            PoolPoolShortName = 3,
            Image = 4,
            Center = 5,
            Free = Center
        }

        public enum CellState
        {
            Unselected = 0,
            Selected = 1,
            SelectedOnce = 2,
            buzzed = Selected,
            answered = SelectedOnce
        }

        public Guid Id { get; set; }

        public int Index { get; set; }

        public CellType Type { get; set; }

        public CellState State { get; set; }

        public string DisplayText { get; set; }

        public byte[] Image { get; set; }

        public bool Locked { get; set; }
    }
}
