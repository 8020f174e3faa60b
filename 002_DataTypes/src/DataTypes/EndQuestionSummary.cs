/*
 * Counts of correct, incorrect and no-vote responses for a question, under the keys nr, nw and nu.
 */
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes
{
    public class EndQuestionSummary
    {
        [JsonProperty("nr")]
        public int Correct { get; set; }

        [JsonProperty("nw")]
        public int Incorrect { get; set; }

        [JsonProperty("nu")]
        public int NoVote { get; set; }

    }
}
