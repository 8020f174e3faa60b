/*
 * Immutable 8-bit RGBA color with value equality that converts to and from an int packed as ARGB,
 * with alpha in the top byte.
 */
namespace CYTEVIO.DataTypes
{
    public readonly record struct UniColor(byte R, byte G, byte B, byte A)
    {
        public static UniColor White => new UniColor(255, 255, 255, 255);

        public static UniColor Red => new UniColor(255, 0, 0, 255);

        public static UniColor Gray => new UniColor(128, 128, 128, 255);

        /// <summary>
        /// E.g. White packs to 0xFFFFFFFF, which is -1 as an int.
        /// </summary>
        public int PackedRgba => (A << 24) | (R << 16) | (G << 8) | B;

        public static UniColor FromRgba(int r, int g, int b, int a) => new UniColor((byte)r, (byte)g, (byte)b, (byte)a);

        public static UniColor FromRgba(int r, int g, int b, float a) => FromRgba(r, g, b, (int)(a * 255));

        /// <summary>
        /// Floats are scaled by 255 and truncated, so 0.5 becomes 127.
        /// </summary>
        public static UniColor FromRgba(float r, float g, float b, float a) => FromRgba((int)(r * 255), (int)(g * 255), (int)(b * 255), (int)(a * 255));

        public static UniColor FromInt(int argb) => FromRgba((argb >> 16) & 0xFF, (argb >> 8) & 0xFF, argb & 0xFF, (argb >> 24) & 0xFF);
    }
}
