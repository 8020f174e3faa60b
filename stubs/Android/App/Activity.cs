// Stand-in for Android.App.Activity: lifecycle driven by the stand-in device, a window with a view tree, fragments.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using AndroidX.Fragment.App;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Activity : ContextThemeWrapper
	{
		Window window;
		internal FragmentManager fragments;
		internal int state;

		public Intent Intent { get; set; }
		public Window Window => window ??= new Window(this);
		public IWindowManager WindowManager => Window.WindowManager;
		/// <summary>
		/// This stub builds a new inflater on each read, whereas Android returns the window's
		/// single inflater.
		/// </summary>
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public View CurrentFocus => Device.Current.Focus is View v && v.Window == window ? v : null;
		public bool IsFinishing { get; internal set; }
		public bool HasWindowFocus => state == 4 && Device.Current.TopWindow == window;
		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
		public Application Application => Device.Current.Application;
		internal FragmentManager Fragments => fragments ??= new FragmentManager(this, null);

		protected virtual void AttachBaseContext(Context @base) { }
		protected virtual void OnCreate(Bundle savedInstanceState) => Fragments.Restore(savedInstanceState);
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) => Fragments.Save(outState);
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

		public void SetContentView(int layoutResId) => Window.SetContentView(LayoutInflater.Inflate(layoutResId, null));
		public void SetContentView(View view) => Window.SetContentView(view);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
		public View FindViewById(int id) => Window.DecorView.FindViewById(id);

		public void RunOnUiThread(Action action) => UiThread.Run(action);

		public virtual void Finish() => Device.Current.Finish(this);
		/// <summary>
		/// This stub ignores the mode argument; Android uses it as the operating mode of the
		/// preferences file.
		/// </summary>
		public ISharedPreferences GetPreferences(FileCreationMode mode) => SharedPreferences.Open(GetType().Name);

		internal void PerformCreate(Bundle saved) { AttachBaseContext(Device.Current.Application); OnCreate(saved); state = 1; Fragments.MoveTo(2); }
		internal void PerformStart() { OnStart(); state = 3; Fragments.MoveTo(3); }
		internal void PerformResume() { OnResume(); state = 4; Fragments.MoveTo(4); }
		internal void PerformPause() { Fragments.MoveTo(3); OnPause(); state = 3; }
		internal void PerformStop() { Fragments.MoveTo(2); OnStop(); state = 2; }
		internal void PerformDestroy() { Fragments.MoveTo(0); OnDestroy(); state = -1; }
		internal void PerformSave(Bundle b) => OnSaveInstanceState(b);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
		public SoftInput WindowSoftInputMode { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}
}
