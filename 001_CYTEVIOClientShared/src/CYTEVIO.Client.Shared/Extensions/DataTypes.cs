/*
 * Adds one extension telling whether a jingle node is a folder with at least one child.
 */
using CYTEVIO.DataTypes;

namespace CYTEVIO.Client.Shared.Extensions
{
    public static class DataTypes
    {
        public static bool IsFolderTypeAndHasChildren(this JingleNode jingleNode)
        {
            // Reads Children.Length, so a folder node is expected to have a non-null Children
            // array.
            return jingleNode.Type == JingleNode.NodeType.Folder && jingleNode.Children.Length > 0;
        }
    }
}
