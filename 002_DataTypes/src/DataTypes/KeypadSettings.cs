/*
 * Per-keypad options for mute, extended keypad, group lock and the jokers on offer, marked
 * Serializable and stored under short JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class KeypadSettings
    {
        [JsonProperty("m")]
        public bool Mute { get; set; }
        
        [JsonProperty("e")]
        public bool ExtendedKeypad { get; set; }

        [JsonProperty("l")]
        public bool LockGroup { get; set; }

        [JsonProperty("jk")]
        public KeypadJoker[] Jokers { get; set; }
    }
}
