/*
 * Tallies of agree, disagree and no-vote responses, serialized under the short JSON keys a, d and
 * nv.
 */
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes
{
    public class AgreeDisagreeSummary
    {
        [JsonProperty("a")]
        public int Agree { get; set; }

        [JsonProperty("d")]
        public int Disagree { get; set; }

        [JsonProperty("nv")]
        public int NoVote { get; set; }
    }
}
