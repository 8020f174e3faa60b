// Stand-in for Android's Android.Graphics (Color, Point, Rect, Bitmap, BitmapFactory, Canvas, Paint, Path, Typeface, BlurMaskFilter): drawing and decoding handed on to SkiaSharp.
using System;
using System.Threading.Tasks;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | b & 255; }

		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public static Color Transparent => new Color(0);
		public static Color White => new Color(255, 255, 255);
		public static Color Red => new Color(255, 0, 0);
		public static Color Yellow => new Color(255, 255, 0);
		public static Color DarkRed => new Color(139, 0, 0);

		public int ToArgb() => argb;
		public static implicit operator int(Color c) => c.argb;
		public override string ToString() => $"#{argb:X8}";
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16 }

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Point : Java.Lang.Object
	{
		public int X;
		public int Y;

		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}

	public class Typeface : Java.Lang.Object
	{
		/// <summary>
		/// The path is ignored and a blank typeface is returned; Android loads the font file and
		/// throws when the asset is missing.
		/// </summary>
		public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
	}

	public class ColorFilter : Java.Lang.Object { }

	public class MaskFilter : Java.Lang.Object
	{
		internal SKMaskFilter Sk;
	}

	public class BlurMaskFilter : MaskFilter
	{
		public enum Blur { Normal, Solid, Outer, Inner }

		public BlurMaskFilter(float radius, Blur style) { Sk = SKMaskFilter.CreateBlur((SKBlurStyle)style, radius / 2); }
	}

	public class Paint : Java.Lang.Object
	{
		internal readonly SKPaint Sk = new SKPaint();

		public Color Color { get => new Color((int)(uint)Sk.Color); set => Sk.Color = new SKColor((uint)value.ToArgb()); }
		public int Alpha { get => Sk.Color.Alpha; set => Sk.Color = Sk.Color.WithAlpha((byte)value); }
		public float StrokeWidth { get => Sk.StrokeWidth; set => Sk.StrokeWidth = value; }
		public bool AntiAlias { get => Sk.IsAntialias; set => Sk.IsAntialias = value; }

		public void SetStyle(Style style) => Sk.Style = style.Sk;

		public MaskFilter SetMaskFilter(MaskFilter filter)
		{
			Sk.MaskFilter = filter?.Sk;
			return filter;
		}

		public sealed class Style : Java.Lang.Object
		{
			internal readonly SKPaintStyle Sk;
			Style(SKPaintStyle sk) { Sk = sk; }
			public static readonly Style Fill = new Style(SKPaintStyle.Fill);
			public static readonly Style Stroke = new Style(SKPaintStyle.Stroke);
		}
	}

	public class Path : Java.Lang.Object
	{
		internal readonly SKPath Sk = new SKPath();

		public void SetFillType(FillType type) => Sk.FillType = type.Sk;
		public void MoveTo(float x, float y) => Sk.MoveTo(x, y);
		public void LineTo(float x, float y) => Sk.LineTo(x, y);
		public void Close() => Sk.Close();

		public sealed class FillType : Java.Lang.Object
		{
			internal readonly SKPathFillType Sk;
			FillType(SKPathFillType sk) { Sk = sk; }
			public static readonly FillType EvenOdd = new FillType(SKPathFillType.EvenOdd);
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		internal readonly SKBitmap Sk;

		internal Bitmap(SKBitmap sk) { Sk = sk; }

		public int Width => Sk.Width;
		public int Height => Sk.Height;

		/// <summary>
		/// The config is ignored, so SkiaSharp's platform color type is used rather than Android's
		/// ARGB_8888 layout.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(width, height));

		/// <summary>
		/// The filter flag is ignored and default sampling is always used; Android filters
		/// bilinearly only when the flag is true.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
			new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), SKSamplingOptions.Default));

		public IntPtr LockPixels() => Sk.GetPixels();
		public void UnlockPixels() { }
		public void Recycle() => Sk.Dispose();
		protected override void Dispose(bool disposing) => Sk.Dispose();
		public override string ToString() => $"bitmap {Width}x{Height}";

		public sealed class Config : Java.Lang.Object
		{
			public static readonly Config Argb8888 = new Config();
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			using var sk = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length));
			return Decode(SKCodec.Create(sk));
		}

		public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.Run(() => DecodeByteArray(data, offset, length));

		public static Bitmap DecodeResource(Resources res, int id) => Decode(SKCodec.Create(res.OpenRawResource(id)));

		static Bitmap Decode(SKCodec codec)
		{
			using (codec) return codec == null ? null : new Bitmap(SKBitmap.Decode(codec));
		}
	}

	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas sk;

		public Canvas(Bitmap bitmap) { sk = new SKCanvas(bitmap.Sk); }

		public void DrawRect(Rect r, Paint paint) => sk.DrawRect(new SKRect(r.Left, r.Top, r.Right, r.Bottom), paint.Sk);
		public void DrawPath(Path path, Paint paint) => sk.DrawPath(path.Sk, paint.Sk);
		protected override void Dispose(bool disposing) => sk.Dispose();
	}
}
