/*
 * A sound command for one channel, with the sound given as bytes or as a URL, plus start and end
 * times and a loop flag.
 */
using Newtonsoft.Json;

namespace CYTEVIO.DataTypes
{
    public class SoundRequest
    {
        public enum SoundCommand
        {
            Play = 0,
            Stop = 1,
            Pause = 2,
            Resume = 3
        }

        /// <summary>
        /// Has no JsonProperty key, so it keeps its property name; Play is 0 and is therefore the
        /// default value.
        /// </summary>
        public SoundCommand Command { get; set; }

        [JsonProperty("ch")]
        public int Channel { get; set; }

        [JsonProperty("sd")]
        public byte[] SoundData { get; set; }

        [JsonProperty("url")]
        public string SoundUrl { get; set; }

        [JsonProperty("start")]
        public int StartTime { get; set; }

        [JsonProperty("end")]
        public int EndTime { get; set; }

        [JsonProperty("lp")]
        public bool Loop { get; set; }
    }

}
