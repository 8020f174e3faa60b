// Stand-in for Android's Android.Net.Uri and Android.Net.Wifi.WifiManager (multicast lock held or not; nothing on the network).
namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string uri;

		Uri(string uri) { this.uri = uri; }

		public static Uri Parse(string uriString) => new Uri(uriString);
		public override string ToString() => uri;
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		public MulticastLock CreateMulticastLock(string tag) => new MulticastLock();

		public class MulticastLock : Java.Lang.Object
		{
			public bool IsHeld { get; private set; }

			public void Acquire() => IsHeld = true;
			public void Release() => IsHeld = false;
		}
	}
}
