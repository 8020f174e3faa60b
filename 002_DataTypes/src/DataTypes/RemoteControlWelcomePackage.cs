/*
 * Bundle for a remote control: a secret token, the pin, question and plugin lists as XML, the
 * current question index, soundpad jingles, a headless flag and version values.
 */
namespace CYTEVIO.DataTypes
{

    public class RemoteControlWelcomePackage
    {
        public string SecretToken { get; set; }

        public string Pin { get; set; }

        public string QuestionsXml { get; set; }

        public string PluginsXml { get; set; }

        public int CurrentQuestionIndex { get; set; }

        public Jingles SoundPadJingles { get; set; }

        public bool IsHeadless { get; set; }

        public string QuizPlayerVersion { get; set; }

        public int ProtocolVersion { get; set; }
    }
}
