/*
 * Models a 5×5 bingo card whose cells are numbered row by row from 0 to 24, and turns win patterns
 * into arrays of cell-index sets, where any one set completes the pattern. Pattern lists
 * round-trip through a comma-separated string of enum names.
 */
using System;
using System.Linq;

namespace CYTEVIO.DataTypes.Bingo
{
    public class BingoCard
    {
        public enum BingoPattern
        {
            None = 0,
            OneLine = 1,
            FourCorners = 2,
            FullCard = 3,
            Custom = 4
        }

        public enum TypeOfCard
        {
            Regular = 0,
            CrazyCrossword = 1
        }

        /// <summary>
        /// Row 2, column 2 (2*5+2), the middle of the grid.
        /// </summary>
        public const int CenterCell = 12;

        public TypeOfCard CardType { get; set; }

        public BingoCell[] Cells { get; set; }

        public byte[] CenterImageData { get; set; }

        public int[][] CustomPatterns { get; set; }

        public int[][] GetCustomPattern(int patternIndex)
        {
            // Wrapped in a one-element array to match the shape of BingoCellsFromPattern; a null
            // list or an out-of-range index gives null.
            return CustomPatterns != null && patternIndex >= 0 && patternIndex < CustomPatterns.Length ? new[] { CustomPatterns[patternIndex] } : null;
        }

        public static int[][] BingoCellsFromPattern(BingoPattern pattern)
        {
            var range = Enumerable.Range(0, 5);
            switch (pattern)
            {
                case BingoPattern.OneLine:
                    // Twelve sets: five rows, five columns, the diagonal 0,6,12,18,24 and the
                    // anti-diagonal 4,8,12,16,20.
                    return range.Select(r => range.Select(c => r * 5 + c).ToArray())
                        .Concat(range.Select(c => range.Select(r => r * 5 + c).ToArray()))
                        .Append(range.Select(i => i * 6).ToArray())
                        .Append(range.Select(i => 4 + i * 4).ToArray()).ToArray();
                case BingoPattern.FourCorners:
                    return new[] { new[] { 0, 4, 20, 24 } };
                case BingoPattern.FullCard:
                    return new[] { Enumerable.Range(0, 25).ToArray() };
                default:
                    return Array.Empty<int[]>();
            }
        }

        public static string PatternsAsString(BingoPattern[] patterns)
        {
            return patterns == null ? string.Empty : string.Join(",", patterns);
        }

        public static BingoPattern[] PatternsFromString(string patterns)
        {
            // Enum.Parse throws on any piece that is not a BingoPattern name or number.
            return string.IsNullOrEmpty(patterns) ? Array.Empty<BingoPattern>() : patterns.Split(',').Select(Enum.Parse<BingoPattern>).ToArray();
        }
    }
}
