/*
 * A named group marked Serializable, whose Name has no short JSON key.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class Group
    {
        public string Name { get; set; }
    }
}
