/*
 * Reads plugin XML into Plugin objects: each Plugin element anywhere in the document yields one
 * entry, with its icon read through ParseBase64Element and its Config elements collected by
 * ParseConfigs. Null or empty input returns an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CYTEVIO.Client.Shared
{
    class PluginXmlParser : XmlParser
    {
        public static Plugin[] Parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return new Plugin[0];

            var doc = XDocument.Parse(xml);
            var result = new List<Plugin>();
            foreach (var item in doc.Descendants("Plugin"))
            {
                // Name, Description and Selection must exist, since .Value is read on them
                // directly and a missing one throws NullReferenceException.
                var plugin = new Plugin()
                {
                    Id = ParseGuidElement(item.Element("Id")).Value,
                    Name = item.Element("Name").Value,
                    Description = item.Element("Description").Value,
                    SelectionMode = ParseSelectionMode(item.Element("Selection").Value),
                    IconData = ParseBase64Element(item.Element("Icon"))
                };
                plugin.Configs = ParseConfigs(item);
                result.Add(plugin);
            }
            return result.ToArray();
        }

        static Plugin.TeamSelectionMode ParseSelectionMode(string value)
        {
            var result = Plugin.TeamSelectionMode.None;
            // On failure Enum.TryParse writes the enum default, None, so unmatched text yields
            // None; names match case-sensitively and numeric text such as "2" is accepted.
            Enum.TryParse(value, out result);
            return result;
        }

        static PluginConfig[] ParseConfigs(XElement pluginElement)
        {
            var result = new List<PluginConfig>();

            // Descendants searches the whole plugin subtree, so Config elements at any depth are
            // collected, in document order.
            foreach (var item in pluginElement.Descendants("Config"))
            {
                result.Add(new PluginConfig()
                {
                    Name = item.Element("Name").Value
                });
            }

            return result.ToArray();
        }
    }
}
