/*
 * Converts a UniColor to an Android color, keeping its red, green, blue and alpha.
 */
using CYTEVIO.DataTypes;

namespace VirtualBuzzer.Android.Extensions
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroidColor(this UniColor color) => new global::Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
