// Stand-in for Xamarin.Essentials (MainThread, Connectivity, AppInfo, Vibration) on the stand-in device.
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Xamarin.Essentials
{
	public static class MainThread
	{
		public static bool IsMainThread => UiThread.IsCurrent;

		public static void BeginInvokeOnMainThread(Action action) => UiThread.Run(action);
	}

	public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

	public class ConnectivityChangedEventArgs : EventArgs { }

	public static class Connectivity
	{
		static Connectivity()
		{
			Device.WifiChanged += on => UiThread.Post(() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs()));
		}

		public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
			Device.Current?.Wifi == false ? Array.Empty<ConnectionProfile>() : new[] { ConnectionProfile.WiFi };

		public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
	}

	public static class AppInfo
	{
		public static string VersionString => Device.Current.VersionName;
		public static string BuildString => Device.Current.VersionCode.ToString();
		public static Version Version => Version.Parse(VersionString);
	}

	public static class Vibration
	{
		/// <summary>
		/// Only logged; Essentials vibrates the device.
		/// </summary>
		public static void Vibrate(double duration) => Device.Log($"vibrate {duration} ms");
		public static void Vibrate(TimeSpan duration) => Vibrate(duration.TotalMilliseconds);
	}

	public class FeatureNotSupportedException : NotSupportedException { }
}
