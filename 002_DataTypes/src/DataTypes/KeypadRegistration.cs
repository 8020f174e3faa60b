/*
 * Registration data from a keypad: pin, user id, nickname, client type, ticket, group, protocol
 * version and locale, each under a short JSON key.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    public class KeypadRegistration
    {
        /// <summary>
        /// Unknown is 0, so a registration whose JSON has no c key deserializes with ClientType
        /// Unknown.
        /// </summary>
        public enum Client
        {
            Unknown = 0,
            Browser = 1,
            App = 2
        }

        [JsonProperty("p")]
        public string Pin { get; set; }

        [JsonProperty("uid")]
        public Guid UserId { get; set; }

        [JsonProperty("nn")]
        public string NickName { get; set; }

        [JsonProperty("c")]
        public Client ClientType { get; set; }

        [JsonProperty("t")]
        public string Ticket { get; set; }

        [JsonProperty("g")]
        public string Group { get; set; }

        [JsonProperty("pv")]
        public int ProtocolVersion { get; set; }

        [JsonProperty("lc")]
        public string Locale { get; set; }
    }
}
