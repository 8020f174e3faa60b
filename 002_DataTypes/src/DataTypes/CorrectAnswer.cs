/*
 * Reports, for one question identity, the answer text, whether it was correct, the correct fields
 * as a single string and an end time as an integer.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class CorrectAnswer
    {
        [JsonProperty("a")]
        public string Answer { get; set; }

        [JsonProperty("cf")]
        public string CorrectFields { get; set; }
        
        [JsonProperty("id")]
        public Guid Identity { get; set; }
        
        [JsonProperty("c")]
        public bool Correct { get; set; }

        [JsonProperty("et")]
        public int EndTime { get; set; }

    }
}
