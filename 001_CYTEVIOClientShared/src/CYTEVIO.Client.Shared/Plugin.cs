/*
 * Data for one plugin as read by PluginXmlParser: identity, description, icon bytes, its named
 * configs and its team selection mode.
 */
using System;

namespace CYTEVIO.Client.Shared
{
    public class Plugin
    {
        #region Nested Types

        /// <summary>
        /// None is the first member and so the default value; PluginXmlParser falls back to it for
        /// unmatched Selection text.
        /// </summary>
        public enum TeamSelectionMode
        {
            None,
            Single,
            SingleOrMore,
            ExactlyTwo,
        }
        #endregion Nested Types

        #region Properties

        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Id { get; set; }
        public byte[] IconData { get; set; }
        public PluginConfig[] Configs { get; set; }
        public TeamSelectionMode SelectionMode { get; set; }
        #endregion Properties
    }
}
