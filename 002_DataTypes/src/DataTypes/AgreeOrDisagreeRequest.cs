/*
 * Carries an agree-or-disagree prompt, made of an identity, a timeout in seconds, a title, a
 * question and a keypad number, each under a short JSON key.
 */
using System;
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes
{
    public class AgreeOrDisagreeRequest
    {
        [JsonProperty("id")]
        public Guid Identity { get; set; }

        [JsonProperty("to")]
        public int TimeoutSec { get; set; }

        [JsonProperty("t")]
        public string Title { get; set; }

        [JsonProperty("q")]
        public string Question { get; set; }

        [JsonProperty("wk")]
        public int WinnerKeypad { get; set; }
    }
}
