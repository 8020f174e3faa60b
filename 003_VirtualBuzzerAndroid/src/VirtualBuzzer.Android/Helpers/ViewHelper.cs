/*
 * Walks up from a view through each ViewGroup ancestor, setting child and padding clipping on
 * every one. This lets drawing outside a view's bounds be allowed or cut off all the way up.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace VirtualBuzzer.Android.Helper
{
    internal static class ViewHelper
    {
        #region Public Static Methods

        public static void SetParentClip(View view, bool clip)
        {
            // The walk stops at the first parent that is not a ViewGroup, such as the window root.
            while (view.Parent != null && view.Parent is ViewGroup)
            {
                ViewGroup parent = (ViewGroup)view.Parent;
                parent.SetClipChildren(clip);
                parent.SetClipToPadding(clip);
                view = parent;
            }
        }

        #endregion
    }
}
