// Stand-in for Android.Views.Window, the window manager and display: a root view, flags and the screen's size.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 128, NotTouchable = 16, Secure = 8192, Fullscreen = 1024 }

	public enum WindowFeatures { NoTitle = 1 }

	[Flags]
	public enum SoftInput { AdjustPan = 32, AdjustResize = 16, StateHidden = 2 }

	[Flags]
	public enum GravityFlags { NoGravity = 0, Center = 17, CenterHorizontal = 1, CenterVertical = 16, Left = 3, Right = 5, Top = 48, Bottom = 80, Start = 8388611, End = 8388613 }

	public class Window : Java.Lang.Object, IBinder
	{
		internal Window(Context context)
		{
			Context = context;
			DecorView = new FrameLayout(context) { ownWindow = this };
		}

		public Context Context { get; }
		public View DecorView { get; }
		public WindowManagerFlags Flags { get; private set; }
		public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
		public IWindowManager WindowManager => Display.Manager;
		internal bool Touchable => (Flags & WindowManagerFlags.NotTouchable) == 0;

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
		/// <summary>
		/// Always returns true and stores nothing; Android's Window.requestFeature throws once
		/// content has been set.
		/// </summary>
		public bool RequestFeature(WindowFeatures feature) => true;
		/// <summary>
		/// This and the next two setters do nothing here, while on Android they resize, align or
		/// repaint the window.
		/// </summary>
		public void SetLayout(int width, int height) { }
		public void SetGravity(GravityFlags gravity) { }
		public void SetBackgroundDrawable(Drawable drawable) { }

		internal void SetContentView(View view)
		{
			var root = (ViewGroup)DecorView;
			root.RemoveAllViews();
			(view.Parent as ViewGroup)?.RemoveView(view);
			root.AddView(view);
		}
	}

	public class WindowManagerLayoutParams : Java.Lang.Object
	{
		public int WindowAnimations { get; set; }
	}

	public interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object, IWindowManager
	{
		internal static readonly Display Manager = new Display();
		public Display DefaultDisplay => this;

		public void GetSize(Point outSize)
		{
			outSize.X = Device.Current.Landscape ? 2340 : 1080;
			outSize.Y = Device.Current.Landscape ? 1080 : 2340;
		}

		public void GetMetrics(DisplayMetrics outMetrics) => Device.Current.Metrics.CopyTo(outMetrics);
	}
}
