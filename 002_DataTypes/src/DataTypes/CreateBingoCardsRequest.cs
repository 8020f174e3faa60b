/*
 * Asks for bingo cards of one requested type, giving patterns, a source file, a blank count,
 * optional centre image bytes, a pattern index and a confirm-claim flag.
 */
using CYTEVIO.DataTypes.Bingo;
using System;

namespace CYTEVIO.DataTypes
{
    public class CreateBingoCardsRequest
    {
        /// <summary>
        /// Each value has a fixed number, and enums serialize as integers by default, so
        /// renumbering would change the meaning of requests that are stored or sent.
        /// </summary>
        public enum RequestedType
        {
            TriviaBingo = 0,
            RegularBingo = 1,
            SwitchPattern = 2,
            EmojiBingo = 3
        };

        public BingoCard.BingoPattern[] Patterns { get; set; }

        public string BingoFile { get; set; }

        public RequestedType Request { get; set; }

        public Guid Id { get; set; }

        public int Blanks { get; set; }

        public byte[] CenterImageData { get; set; }

        public bool Isl { get; set; }

        public int PatternIndex { get; set; }

        public bool ConfirmClaim { get; set; }
    }
}
