/*
 * Serializable player record that PlayersXmlParser fills from each Player element, with Score
 * defaulting to 0 and Enabled to true.
 */
using System;

namespace CYTEVIO.Client.Shared
{
    [Serializable]
    public class Player
    {
        #region Properties

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public int Score { get; set; }
        public bool Enabled { get; set; }
        public int Keypad { get; set; }
        #endregion Properties
    }
}
