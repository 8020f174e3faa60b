/*
 * One leaderboard row with a player name, score, keypad number and rank under the keys n, s, k and
 * r, marked Serializable.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class LeaderboardEntry
    {
        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("s")]
        public int Score { get; set; }

        [JsonProperty("k")]
        public int Keypad { get; set; }

        [JsonProperty("r")]
        public int Rank { get; set; }
    }
}
