/*
 * Ruling for one question identity, made of the answer text, an end time and two maps keyed by
 * integer device number that give a correct flag and correct fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class Judgement
    {
        [JsonProperty("a")]
        public string Answer { get; set; }

        [JsonProperty("id")]
        public Guid Identity { get; set; }

        [JsonProperty("j")]
        public Dictionary<int, bool> DeviceJudgement { get; set; }

        [JsonProperty("cf")]
        public Dictionary<int, string> DeviceCorrectFields { get; set; }

        [JsonProperty("et")]
        public int EndTime { get; set; }
    }
}
