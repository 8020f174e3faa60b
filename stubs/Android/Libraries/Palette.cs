// Stand-in for AndroidX.Palette (Palette): the dark vibrant swatch picked from the bitmap's pixels, simply.
using System;
using Android.Graphics;

namespace AndroidX.Palette.Graphics
{
	public class Palette : Java.Lang.Object
	{
		readonly int? darkVibrant;

		Palette(int? darkVibrant) { this.darkVibrant = darkVibrant; }

		public static Builder From(Bitmap bitmap) => new Builder(bitmap);

		public int GetDarkVibrantColor(int defaultColor) => darkVibrant ?? defaultColor;

		public class Builder : Java.Lang.Object
		{
			readonly Bitmap bitmap;

			internal Builder(Bitmap bitmap) { this.bitmap = bitmap; }

			/// <summary>
			/// A coarse color histogram scored for saturation and darkness replaces AndroidX's
			/// median-cut quantizer and target scoring, so the chosen color can differ from
			/// Android's.
			/// </summary>
			public Palette Generate()
			{
				var sk = bitmap.Sk;
				var counts = new int[32768];
				int stepX = Math.Max(1, sk.Width / 64), stepY = Math.Max(1, sk.Height / 64);
				for (int y = 0; y < sk.Height; y += stepY)
					for (int x = 0; x < sk.Width; x += stepX)
					{
						var c = sk.GetPixel(x, y);
						if (c.Alpha > 127) counts[(c.Red >> 3) << 10 | (c.Green >> 3) << 5 | c.Blue >> 3]++;
					}
				int best = -1, total = 0;
				double bestScore = 0;
				foreach (var n in counts) total += n;
				for (int i = 0; i < counts.Length; i++)
				{
					if (counts[i] == 0) continue;
					var (s, l) = Hsl(Rgb(i));
					if (s < 0.35 || l > 0.45) continue;
					var score = s * 3 + (1 - Math.Abs(l - 0.26)) * 6 + (double)counts[i] / total;
					if (score > bestScore) { bestScore = score; best = i; }
				}
				return new Palette(best < 0 ? null : Rgb(best).ToArgb());
			}

			static Color Rgb(int bucket) => new Color((bucket >> 10) << 3 | 4, (bucket >> 5 & 31) << 3 | 4, (bucket & 31) << 3 | 4);

			static (double s, double l) Hsl(Color c)
			{
				double max = Math.Max(c.R, Math.Max(c.G, c.B)) / 255.0, min = Math.Min(c.R, Math.Min(c.G, c.B)) / 255.0, l = (max + min) / 2;
				return (max == min ? 0 : (max - min) / (1 - Math.Abs(2 * l - 1)), l);
			}
		}
	}
}
