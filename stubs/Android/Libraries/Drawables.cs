// Stand-in for Android's Android.Graphics.Drawables (Drawable, ColorDrawable, GradientDrawable, BitmapDrawable): they hold what they would draw.
namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		/// <summary>
		/// Both do nothing here; on Android they change how the drawable is painted.
		/// </summary>
		public void SetTint(int tintColor) { }
		public void SetColorFilter(ColorFilter colorFilter) { }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; }
		public override string ToString() => Color.ToString();
	}

	public class GradientDrawable : Drawable
	{
		public Color? Color { get; private set; }

		public void SetColor(int argb) => Color = new Color(argb);
		public override string ToString() => "shape " + Color;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; }
		public override string ToString() => Bitmap?.ToString();
	}
}
