/*
 * Registration data for a quiz center: a token, a license key, a site name, a version, available
 * content, plugins and players as XML strings, and a list of zones.
 */
using System;

namespace CYTEVIO.DataTypes
{
    public class QuizCenterRegistration
    {
        public string Token { get; set; }
        public string LicenseKey { get; set; }
        public string SiteName { get; set; }
        public string Version { get; set; }
        public string AvailableContentXml { get; set; }
        public string AvailablePluginsXml { get; set; }
        public string PlayersXml { get; set; }
        public string[] Zones { get; set; }
    }
}
