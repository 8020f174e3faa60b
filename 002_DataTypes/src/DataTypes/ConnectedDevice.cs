/*
 * Describes one device connection: its numeric id, nickname, connect time, user id, jingle, ticket
 * and group, each mapped to a single-letter JSON key.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    public class ConnectedDevice
    {
        [JsonProperty("d")]
        public int DeviceId { get; set; }

        [JsonProperty("n")]
        public string NickName { get; set; }

        /// <summary>
        /// Written through Json.NET's date handling, so its text form follows the serializer's date
        /// settings.
        /// </summary>
        [JsonProperty("c")]
        public DateTime ConnectAt { get; set; }

        [JsonProperty("u")]
        public Guid UserId { get; set; }

        [JsonProperty("j")]
        public string Jingle { get; set; }

        [JsonProperty("t")]
        public string Ticket { get; set; }

        [JsonProperty("g")]
        public string Group { get; set; }
    }
}
