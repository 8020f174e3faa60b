/*
 * Protected static helpers that turn optional XElements into values for derived parsers. A missing
 * element yields null, an empty string or the caller's default. Unparsable int, Guid and bool text
 * also yields null or the default. ParseBase64Element and ParseDateTime instead let format errors
 * from Convert.FromBase64String and DateTime.Parse propagate. The Optional variants wrap the
 * nullable ones and substitute the default for both a missing element and an unparsable value.
 */
using System;
using System.Xml.Linq;

namespace CYTEVIO.Client.Shared
{
    public class XmlParser
    {
        protected static string ParseOptionalStringElement(XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }

            return element.Value;
        }

        protected static int ParseOptionalIntElement(XElement element, int defaultValue)
        {
            if (element == null)
            {
                return defaultValue;
            }

            // Reaching this point means the element exists, so a null result can only come from
            // text that int.TryParse rejects.
            int? result = ParseIntElement(element);

            if (result == null)
            {
                return defaultValue;
            }

            // Result is known non-null here, so the fallback of 0 is never used.
            return result ?? 0;
        }

        protected static int? ParseIntElement(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            if (int.TryParse(element.Value, out int result))
            {
                return result;
            }

            return null;
        }

        protected static Guid? ParseGuidElement(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            if (Guid.TryParse(element.Value, out Guid result))
            {
                return result;
            }

            return null;
        }

        protected static bool ParseOptionalBoolElement(XElement element, bool defaultValue)
        {
            if (element == null)
            {
                return defaultValue;
            }

            bool? result = ParseBoolElement(element);

            if (result == null)
            {
                return defaultValue;
            }

            return result ?? false;
        }

        protected static bool? ParseBoolElement(XElement element)
        {
            // Reads Value without a null check, so callers must pass an existing element, as
            // ParseOptionalBoolElement ensures.
            string value = element.Value;

            // The old .NET Compact Framework-based TelriVia converts bools to "0" and "1" for serialization, so we need to accept that.
            if (value == "0")
            {
                return false;
            }

            if (value == "1")
            {
                return true;
            }

            // Besides "0" and "1", it accepts "true" and "false" in any case; anything else,
            // including an empty string, gives null.
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }

            return null;
        }

        protected static byte[] ParseBase64Element(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            return Convert.FromBase64String(element.Value);
        }

        protected static DateTime? ParseDateTime(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            // DateTime.Parse uses the current culture and throws on text it cannot read, rather
            // than returning null.
            return DateTime.Parse(element.Value);
        }
    }
}
