/*
 * A message for a keypad, carrying its type, text, title, a timeout in milliseconds, a confirm
 * flag and the target keypad number.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class TextMessage
    {
        /// <summary>
        /// Each member carries a two-letter JsonProperty name, and the Type property that holds it
        /// is keyed p.
        /// </summary>
        public enum MessageType
        {
            [JsonProperty("tm")]
            TextMessage = 0,

            [JsonProperty("pw")]
            PointsWon = 1,

            [JsonProperty("ht")]
            Hint = 2,

            [JsonProperty("rg")]
            Registered = 3,

            [JsonProperty("jp")]
            JokerPlayed = 4,

            [JsonProperty("nt")]
            Notification = 5
        }

        [JsonProperty("p")]
        public MessageType Type { get; set; }

        /// <summary>
        /// Message and Title start as empty strings, not null, on a new instance.
        /// </summary>
        [JsonProperty("m")]
        public string Message { get; set; } = string.Empty;
        
        [JsonProperty("i")]
        public string Title { get; set; } = string.Empty;
        
        [JsonProperty("t")]
        public int TimeoutMs { get; set; }

        [JsonProperty("c")]
        public bool Confirm { get; set; }

        [JsonProperty("k")]
        public int Keypad { get; set; }
    }
}
