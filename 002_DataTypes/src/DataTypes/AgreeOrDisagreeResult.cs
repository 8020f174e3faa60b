/*
 * One keypad's reply, where Agree is nullable so a reply can carry neither true nor false.
 */
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes
{
    public class AgreeOrDisagreeResult
    {
        [JsonProperty("k")]
        public int Keypad { get; set; }
        [JsonProperty("a")]
        public bool? Agree { get; set; }
    }
}
