/*
 * Pairs a device number with a time in milliseconds.
 */
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes
{
    public class PingTime
    {
        [JsonProperty("d")]
        public int Device { get; set; }
        [JsonProperty("t")]
        public int TimeMs { get; set; }
    }
}
