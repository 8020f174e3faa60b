/*
 * Points given to a keypad along with its rank and an identity, marked Serializable and mapped to
 * short JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class BonusPoints
    {
        [JsonProperty("id")]
        public Guid Identity { get; set; }

        [JsonProperty("k")]
        public int Keypad { get; set; }

        [JsonProperty("p")]
        public int Points { get; set; }

        [JsonProperty("r")]
        public int Rank { get; set; }        
    }
}
