// Stand-in for Android.Content.Context and ContextWrapper: resources, services, preferences and activity starts on the stand-in device.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string WifiService = "wifi";

		public virtual Resources Resources => Resources.Shared;
		public virtual AssetManager Assets => AssetManager.Shared;
		public virtual Context ApplicationContext => Device.Current.Application;
		public virtual string PackageName => Device.Current.PackageName;
		public virtual PackageManager PackageManager => PackageManager.Shared;
		public virtual Resources.Theme Theme => null;

		public string GetString(int resId) => Resources.GetString(resId);
		public string GetString(int resId, params Java.Lang.Object[] args) => Resources.GetString(resId, args);
		public string GetText(int resId) => Resources.GetString(resId);

		public virtual Java.Lang.Object GetSystemService(string name) => Device.Current.GetSystemService(name, this);

		public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(intent);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		/// <summary>
		/// The passed context is ignored, so calls go to the shared device state; Android's
		/// ContextWrapper hands every call to the context it wraps.
		/// </summary>
		public ContextWrapper(Context context) { }
	}

	public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768, MultiProcess = 4 }
}
