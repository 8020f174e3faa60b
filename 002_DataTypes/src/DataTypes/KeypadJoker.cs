/*
 * A joker offered to keypads, with an internal name, a display name and an Available count.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class KeypadJoker
    {
        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("dn")]
        public string DisplayName { get; set; }

        [JsonProperty("a")]
        public int Available { get; set; }
    }
}
