/*
 * Forms a tree of jingle entries: Jingles holds the top-level nodes, and each JingleNode is a file
 * or a folder with a path and a name.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    public class Jingles
    {
        [JsonProperty("n")]
        public JingleNode[] Nodes { get; set; }
    }

    [Serializable]
    public class JingleNode
    {
        public enum NodeType
        {
            File = 0,
            Folder = 1
        };

        [JsonProperty("t")]
        public NodeType Type { get; set; }

        [JsonProperty("p")]
        public string Path { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        /// <summary>
        /// Holds nodes of the same type, so folders can nest to any depth.
        /// </summary>
        [JsonProperty("c")]
        public JingleNode[] Children { get; set; }
    }
}
