/*
 * Registration data for a quiz player: computer id, license details, keypad strings, a remote
 * control token, app context and version, used names, pin reuse and forced pin choices, branding,
 * soundpad jingles, mode flags, culture, groups and keypad settings. None of its properties has a
 * JsonProperty key, so each is serialized under its own name.
 */
using System.Xml.Serialization;

namespace CYTEVIO.DataTypes
{

    public class QuizPlayerRegistration
    {
        public string ComputerId { get; set; }

        public string LicenseKey { get; set; }

        public string LicenseType { get; set; }

        public string KeypadString { get; set; }

        public string LocalKeypadString { get; set; }

        public string RemoteControlToken { get; set; }

        public string AppContext { get; set; }

        public string[] UsedNames { get; set; }

        public int ProtocolVersion { get; set; }

        public string AppVersion { get; set; }

        public bool IsStandAloneMinigame { get; set; }

        public bool ReusePin { get; set; }

        public string ForcedPin { get; set; }

        public DeviceBranding Branding { get; set; }

        public Jingles SoundPadJingles { get; set; }

        public bool AlwaysOn { get; set; }

        public bool IsHeadless { get; set; }

        public string Culture { get; set; }

        public Group[] Groups { get; set; }

        public KeypadSettings KeypadSettings { get; set; }
    }
}
