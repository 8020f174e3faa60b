// Stand-in for the AndroidX and Material pieces the app names: AppCompat, Toolbar, DrawerLayout, NavigationView, FloatingActionButton, ContextCompat, PreferenceManager, RecyclerView.
using System;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		/// <summary>
		/// This stub ignores the toolbar; AppCompat would make it the activity's action bar.
		/// </summary>
		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { }
	}

	public class ActionBarDrawerToggle : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
	{
		/// <summary>
		/// Unlike AndroidX, this stub wires nothing: the toolbar's navigation icon never toggles
		/// the drawer and SyncState draws no icon.
		/// </summary>
		public ActionBarDrawerToggle(Android.App.Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }
		public void SyncState() { }
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context) { }
	}
}

namespace AndroidX.AppCompat.Content.Res
{
	public static class AppCompatResources { }
}

namespace AndroidX.DrawerLayout.Widget
{
	public class DrawerLayout : ViewGroup
	{
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context) { }

		public bool Open { get; internal set; }
		/// <summary>
		/// Listeners are dropped in this stub, so none hears the drawer open or close, unlike
		/// AndroidX.
		/// </summary>
		public void AddDrawerListener(IDrawerListener listener) { }
		public bool IsDrawerOpen(int gravity) => Open;
		public void OpenDrawer(int gravity) => Open = true;
		public void CloseDrawer(int gravity) => Open = false;

		public interface IDrawerListener : Android.Runtime.IJavaObject { }
	}
}

namespace Google.Android.Material.Navigation
{
	public class NavigationView : FrameLayout
	{
		IOnNavigationItemSelectedListener listener;

		public NavigationView(Context context) : base(context) { }
		public NavigationView(Context context, IAttributeSet attrs) : base(context) { }

		public IMenu Menu { get; } = new global::Android.Views.Menu();
		public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => this.listener = listener;

		internal bool Select(int id) =>
			((global::Android.Views.Menu)Menu).Items.FirstOrDefault(i => i.ItemId == id) is IMenuItem item && listener?.OnNavigationItemSelected(item) == true;

		internal override void ApplyAttribute(string name, string value)
		{
			if (name != "menu") { base.ApplyAttribute(name, value); return; }
			var path = ResourceTable.FilePath(ResourceTable.Id("menu", value.Split('/')[1]));
			XNamespace ns = "http://schemas.android.com/apk/res/android";
			foreach (var item in XDocument.Load(path).Descendants("item"))
				Menu.Add(0, ResourceTable.Id("id", ((string)item.Attribute(ns + "id")).Split('/')[1]), 0, ResourceTable.Resolve((string)item.Attribute(ns + "title")));
		}

		public override string Describe() => "menu " + string.Join(", ", ((global::Android.Views.Menu)Menu).Items.Select(i => ResourceTable.NameOrNull(i.ItemId) + " \"" + i.Title + '"'));

		public interface IOnNavigationItemSelectedListener : global::Android.Runtime.IJavaObject
		{
			bool OnNavigationItemSelected(IMenuItem menuItem);
		}
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }
		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context) { }
		public ColorStateList BackgroundTintList { get; set; }
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);
		public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, null);
	}
}

namespace AndroidX.Core.Graphics
{
	public enum BlendModeCompat { SrcAtop = 10 }

	public static class BlendModeColorFilterCompat
	{
		/// <summary>
		/// This stub ignores color and mode and returns a bare filter; AndroidX returns one that
		/// tints in the given blend mode.
		/// </summary>
		public static ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat mode) => new ColorFilter();
	}
}

namespace AndroidX.Preference
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Open(Device.Current.PackageName + "_preferences");
	}
}

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : ViewGroup
	{
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context) { }

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { ItemView = itemView; }
			public View ItemView { get; }
		}
	}
}
