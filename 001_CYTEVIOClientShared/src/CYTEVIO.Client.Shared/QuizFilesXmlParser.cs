/*
 * Reads a quiz file list from XML into AvailableQuizFile entries, one per Quizfile element
 * anywhere in the document; null or empty input returns an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CYTEVIO.Client.Shared
{
    class QuizFilesXmlParser : XmlParser
    {
        public static AvailableQuizFile[] Parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return new AvailableQuizFile[0];

            var doc = XDocument.Parse(xml);

            var result = new List<AvailableQuizFile>();
            foreach (var item in doc.Descendants("Quizfile"))
            {
                // Name and Path must be present, since a missing one throws NullReferenceException
                // on .Value; the Date element is read through ParseDateTime.
                result.Add(new AvailableQuizFile()
                {
                    Name = item.Element("Name").Value,
                    Path = item.Element("Path").Value,
                    TimeStamp = ParseDateTime(item.Element("Date")).Value
                });
            }

            return result.ToArray();
        }
    }
}
