/*
 * Classifies the display as landscape or tablet from the sizes that AnimatorHelper reports.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;

namespace VirtualBuzzer.Android.Helper
{
    static class TextSizeHelper
    {
        #region Internals

        internal static bool IsLandscape()
        {
            Point displaySize = AnimatorHelper.GetDisplaySize();
            return displaySize.X >= displaySize.Y;
        }

        internal static bool IsTablet()
        {
            // The shorter side in dp decides. For example, 960x600 dp has a shorter side of 600
            // and counts as a tablet, while 640x360 does not.
            Point displayDipSize = AnimatorHelper.GetDisplayDipSize();
            if (displayDipSize.X >= displayDipSize.Y)
                return displayDipSize.Y >= 600;
            return displayDipSize.X >= 600;
        }

        #endregion
    }
}
