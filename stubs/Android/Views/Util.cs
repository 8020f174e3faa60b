// Stand-in for Android.Util: attribute sets from layouts, display metrics of the stand-in screen, size units.
using System.Collections.Generic;

namespace Android.Util
{
	public interface IAttributeSet : Android.Runtime.IJavaObject { }

	public static class Log
	{
		/// <summary>
		/// Returns 0, unlike Android, which returns the number of bytes written.
		/// </summary>
		public static int Debug(string tag, string msg) { Android.StandIn.Device.Log("D/" + tag + ": " + msg); return 0; }
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 3;
		public float ScaledDensity { get; set; } = 3;
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2340;

		internal void CopyTo(DisplayMetrics o)
		{
			o.Density = Density;
			o.ScaledDensity = ScaledDensity;
			o.WidthPixels = WidthPixels;
			o.HeightPixels = HeightPixels;
		}
	}
}
