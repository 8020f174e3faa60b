// Stand-in for Android.OS: Bundle, Handler/Looper on the stand-in UI thread, Build facts of the stand-in device.
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Android.OS
{
	public interface IBinder : Android.Runtime.IJavaObject { }

	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public bool ContainsKey(string key) => values.ContainsKey(key);
		T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

		public void PutBoolean(string key, bool value) => values[key] = value;
		public void PutInt(string key, int value) => values[key] = value;
		public void PutString(string key, string value) => values[key] = value;
		public void PutStringArray(string key, string[] value) => values[key] = value;
		public void PutFloatArray(string key, float[] value) => values[key] = value;
		public void PutIntArray(string key, int[] value) => values[key] = value;
		public void PutBooleanArray(string key, bool[] value) => values[key] = value;
		internal void PutBundle(string key, Bundle value) => values[key] = value;

		public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
		public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public string GetString(string key) => Get<string>(key, null);
		public string[] GetStringArray(string key) => Get<string[]>(key, null);
		public float[] GetFloatArray(string key) => Get<float[]>(key, null);
		public int[] GetIntArray(string key) => Get<int[]>(key, null);
		public bool[] GetBooleanArray(string key) => Get<bool[]>(key, null);
		internal Bundle GetBundle(string key) => Get<Bundle>(key, null);
	}

	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
	}

	public class Handler : Java.Lang.Object
	{
		public Handler(Looper looper) { }

		public bool PostDelayed(Action action, long delayMillis) { UiThread.Post(action, delayMillis); return true; }
	}

	public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

	public static class Build
	{
		public static string Fingerprint => "standin/virtualbuzzer/device:13/TQ3A.230901.001/1:user/release-keys";

		public static class VERSION
		{
			/// <summary>
			/// Fixed at 33 in this stub; on Android it is the device's API level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}
}
