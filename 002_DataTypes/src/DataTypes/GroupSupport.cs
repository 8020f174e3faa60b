/*
 * Wraps an array of Group entries in one Serializable object.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class GroupSupport
    {
        public Group[] Groups { get; set; }
    }
}
