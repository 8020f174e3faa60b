/*
 * One countdown step holding the seconds left and a points value, under the keys t and p.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class CountdownTick
    {
        [JsonProperty("t")]
        public int TimeLeftSec { get; set; }

        [JsonProperty("p")]
        public int Points { get; set; }
    }
}
