/*
 * Promotional content made of image and video bytes, header and footer text and a display time in
 * seconds; ImageData is stored under the JSON key id.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class Promotion
    {
        [JsonProperty("id")]
        public byte[] ImageData { get; set; }

        [JsonProperty("vd")]
        public byte[] VideoData { get; set; }

        [JsonProperty("h")]
        public string Header { get; set; }

        [JsonProperty("f")]
        public string Footer { get; set; }

        [JsonProperty("dt")]
        public int DisplayTimeSec { get; set; }
    }
}
