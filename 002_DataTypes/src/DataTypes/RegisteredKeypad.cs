/*
 * Links a connection id and a user id to an assigned keypad number, nickname, ticket and group;
 * UserId uses the JSON key cl, not the uid key that KeypadRegistration uses.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    public class RegisteredKeypad
    {
        [JsonProperty("co")]
        public string ConnectionId { get; set; }

        [JsonProperty("cl")]
        public Guid UserId { get; set; }

        [JsonProperty("kp")]
        public int Keypad { get; set; }

        [JsonProperty("nn")]
        public string NickName { get; set; }

        [JsonProperty("tk")]
        public string Ticket { get; set; }

        [JsonProperty("g")]
        public string Group { get; set; }
    }
}
