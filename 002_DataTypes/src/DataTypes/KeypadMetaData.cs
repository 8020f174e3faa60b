/*
 * Pairs a keypad number with a free-form map from string keys to string values.
 */
using System;
using System.Collections.Generic;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class KeypadMetaData
    {
        public int Keypad { get; set; }

        public Dictionary<string, string> Values { get; set; }
    }
}
