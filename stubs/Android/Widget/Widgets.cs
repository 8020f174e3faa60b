// Stand-in for Android.Widget's image views, layouts, Toast and Android.Webkit.WebView: state held, text on the screen dump.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context) { }

		public Drawable Drawable { get; private set; }
		string source;

		/// <summary>
		/// Drawable becomes null here, whereas Android loads the resource's drawable.
		/// </summary>
		public void SetImageResource(int resId) { Drawable = null; source = ResourceTable.NameOrNull(resId); }
		public void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable(bm); source = bm?.ToString(); }
		public void SetImageDrawable(Drawable drawable) { Drawable = drawable; source = drawable?.ToString(); }

		public override string Describe() => source == null ? null : "image " + source;
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		readonly string text;
		Toast(string text) { this.text = text; }

		/// <summary>
		/// The duration is ignored here; Android uses it for how long the toast stays on screen.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
		public void Show() => Device.Toast(text);
	}
}

namespace Android.Webkit
{
	public class WebView : Android.Widget.FrameLayout
	{
		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context) { }

		public string Url { get; private set; }
		string title;

		public void LoadUrl(string url)
		{
			Url = url;
			const string assets = "file:///android_asset/";
			// Only asset pages are read here, and only for their title; other URLs are logged and
			// not fetched, unlike Android, which loads and renders any page.
			if (url.StartsWith(assets))
			{
				var html = File.ReadAllText(AssetManager.FullPath(url.Substring(assets.Length)));
				var m = Regex.Match(html, "<title>(.*?)</title>|<h1[^>]*>(.*?)</h1>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				title = m.Success ? (m.Groups[1].Value + m.Groups[2].Value).Trim() : null;
			}
			else Device.Log("I/WebView: load " + url);
		}

		public override string Describe() => "page " + Url + (title == null ? "" : " \"" + title + '"');
	}
}
