/*
 * Turns a players XML document into Player objects, one per Player element found anywhere in the
 * tree; null or empty input gives an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CYTEVIO.Client.Shared
{
    class PlayersXmlParser : XmlParser
    {
        public static Player[] Parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return new Player[0];

            var doc = XDocument.Parse(xml);
            var result = new List<Player>();
            foreach (var item in doc.Descendants("Player"))
            {
                // A missing Name element throws NullReferenceException, and Keypad's .Value throws
                // InvalidOperationException when ParseIntElement yields null; Score, Group and
                // Enabled may be absent.
                result.Add(new Player()
                {
                    Id = ParseGuidElement(item.Element("Id")).Value,
                    Name = item.Element("Name").Value,
                    Score = ParseOptionalIntElement(item.Element("Score"), 0),
                    Group = ParseOptionalStringElement(item.Element("Group")),
                    Keypad = ParseIntElement(item.Element("Keypad")).Value,
                    Enabled = ParseOptionalBoolElement(item.Element("Enabled"), true)
                });
            }

            return result.ToArray();
        }
        
    }
}
