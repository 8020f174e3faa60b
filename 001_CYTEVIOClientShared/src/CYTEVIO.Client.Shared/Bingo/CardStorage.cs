/*
 * Saves and restores the id and state of every bingo card cell in a file under the local
 * application data folder. SaveState copies each cell's id and state into a list and hands it to
 * Utils.WriteToBinaryFile. RestoreState reads that list back and applies it only when it has as
 * many entries as the card and each stored id equals the id of the cell at the same index.
 * Otherwise it deletes the file through Purge and returns false, so a stale file is read at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYTEVIO.DataTypes.Bingo;
using static CYTEVIO.DataTypes.Bingo.BingoCell;

namespace CYTEVIO.Client.Shared.Bingo
{
    public static class CardStorage
    {
        /// <summary>
        /// Holds the per-cell pair that gets written, kept apart from BingoCell so only id and
        /// state reach the file.
        /// </summary>
        [Serializable]
        private class CellState
        {
            public Guid Id { get; set; }

            public BingoCell.CellState State { get; set; }
        }

        /// <summary>
        /// Rebuilt on every access; SaveState, RestoreState and Purge all resolve to the same path.
        /// </summary>
        private static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "bingocard.xml");

        public static void SaveState(BingoCard card)
        {
            var list = new List<CellState>();
            foreach (var cell in card.Cells)
            {
                list.Add(new CellState { Id = cell.Id, State = cell.State });
            }
            Utils.WriteToBinaryFile(FileName, list, false);
        }

        public static bool RestoreState(BingoCard card)
        {
            if (File.Exists(FileName))
            {
                var list = Utils.ReadFromBinaryFile<List<CellState>>(FileName);

                // A count mismatch means the saved card belongs to a different layout, so nothing
                // is applied.
                if (list.Count == card.Cells.Length)
                {
                    for (var i = 0; i < list.Count; i++)
                    {
                        // those cells never change their positions, since their only contains the control id of a special button
                        if (list[i].Id != card.Cells[i].Id)
                        {
                            Purge();
                            return false;
                        }
                    }
                }
                else
                {
                    Purge();
                    return false;
                }

                // Only reached after every id matched by index, so each FirstOrDefault lookup
                // finds a cell.
                foreach (var state in list)
                {
                    card.Cells.FirstOrDefault(c => c.Id == state.Id).State = state.State;
                }

                return true;
            }

            return false;
        }

        public static void Purge()
        {
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }
        }
    }
}
