/*
 * Holds an array of top LeaderboardEntry rows plus one separate YourEntry.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class Leaderboard
    {
        public LeaderboardEntry[] TopEntries { get; set; }
        public LeaderboardEntry YourEntry { get; set; }        
    }
}
