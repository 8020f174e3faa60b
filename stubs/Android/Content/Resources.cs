// Stand-in for Android.Content.Res (Resources, Configuration, AssetManager, ColorStateList) over the app's Resources/ and Assets/ folders.
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Shared = new Resources();

		public Configuration Configuration { get; } = new Configuration();
		public DisplayMetrics DisplayMetrics => Device.Current.Metrics;

		public string GetString(int id) => ResourceTable.Value("string", id);
		public string GetString(int id, params Java.Lang.Object[] formatArgs) => string.Format(GetString(id), formatArgs);
		public string GetText(int id) => GetString(id);
		public float GetDimension(int id) => ResourceTable.Dimension(ResourceTable.Value("dimen", id));
		public int GetColor(int id, Theme theme) => ResourceTable.Color(ResourceTable.Value("color", id));
		public string GetResourceEntryName(int id) => ResourceTable.Name(id).name;
		public Stream OpenRawResource(int id) => File.OpenRead(ResourceTable.FilePath(id));

		public Drawable GetDrawable(int id, Theme theme)
		{
			if (id == 0) return null;
			var (kind, name) = ResourceTable.Name(id);
			if (kind == "color") return new ColorDrawable(new Color(GetColor(id, theme)));
			var path = ResourceTable.FilePath(id);
			// Any XML drawable comes back as an empty GradientDrawable here, while Android
			// inflates the drawable the XML describes.
			if (path.EndsWith(".xml")) return new GradientDrawable();
			return new BitmapDrawable(BitmapFactory.DecodeResource(this, id));
		}

		public sealed class Theme : Java.Lang.Object { }

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public class Configuration : Java.Lang.Object
	{
		public Configuration() { }
		public Configuration(Configuration o) { FontScale = o.FontScale; }
		public float FontScale { get; set; } = 1;
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The color is ignored here; Android returns a list holding that one color.
		/// </summary>
		public static ColorStateList ValueOf(Color color) => new ColorStateList();
	}

	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Shared = new AssetManager();
		public Stream Open(string fileName) => File.OpenRead(FullPath(fileName));
		public static string FullPath(string fileName) => System.IO.Path.Combine(Device.Current.AppDir, "Assets", fileName);
	}
}
