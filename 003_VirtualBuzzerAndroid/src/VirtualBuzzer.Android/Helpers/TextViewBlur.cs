/*
 * Blurs or unblurs a TextView's glyphs by setting a mask filter on its paint, with a radius of a
 * third of the text size, e.g. 48 px text gives 16. The view is switched to a software layer first
 * because the blur mask filter needs it.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static Android.Graphics.BlurMaskFilter;

namespace VirtualBuzzer.Android.Helper
{
    static class TextViewBlur
    {
        public static void ApplyBlur(TextView tv)
        {
            var filter = new BlurMaskFilter(tv.TextSize / 3, Blur.Normal);
            tv.SetLayerType(LayerType.Software, null);
            tv.Paint.SetMaskFilter(filter);
        }

        public static void ClearBlur(TextView tv)
        {
            tv.SetLayerType(LayerType.Software, null);
            tv.Paint.SetMaskFilter(null);
        }   
    }
}
