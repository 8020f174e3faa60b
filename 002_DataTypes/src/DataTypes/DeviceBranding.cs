/*
 * Holds a device theme: whether branding is on, a light or dark style, colors for each part of the
 * screen, an optional welcome image URL, and raw image bytes. Every color property is initialized,
 * so a new instance has a full theme before any value is assigned.
 */
namespace CYTEVIO.DataTypes
{
    public class DeviceBranding
    {
        public enum AppStyle
        {
            Light = 0,
            Dark = 1
        }

        public bool Enabled { get; set; }

        public AppStyle Style { get; set; }

        /// <summary>
        /// UniColor takes R, G, B, A in that order, and every default here is fully opaque (A 255).
        /// </summary>
        public UniColor HeaderBackgroundColor { get; set; } = new UniColor(1, 83, 159, 255);

        public UniColor HeaderTextColor { get; set; } = UniColor.White;

        public UniColor ThemeBackgroundColor { get; set; } = new UniColor(29, 122, 252, 255);

        public UniColor ThemeTextColor { get; set; } = UniColor.White;

        public UniColor QuestionBackgroundColor { get; set; } = UniColor.White;

        public UniColor QuestionTextColor { get; set; } = new UniColor(0, 0, 0, 255);

        public UniColor InputBackgroundColor { get; set; } = UniColor.White;

        public UniColor FooterBackgroundColor { get; set; } = UniColor.White;

        public UniColor ButtonBackgroundColor { get; set; } = new UniColor(26, 149, 253, 255);

        public UniColor ButtonTextColor { get; set; } = UniColor.White;

        public UniColor ScoreboardLabelTextColor { get; set; } = UniColor.White;

        public UniColor WelcomeImageBackgroundColor { get; set; } = UniColor.White;

        public string WelcomeImageUrl { get; set; }

        public byte[] BackgroundImage { get; set; }

        public byte[] SmallLogo { get; set; }
    }
}
