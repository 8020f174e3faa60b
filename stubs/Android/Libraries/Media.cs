// Stand-in for Android's Android.Media.MediaPlayer: a sound played is a log line on the screen dump.
using Android.Content;
using Android.StandIn;

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		string name;

		public static MediaPlayer Create(Context context, int resid) => new MediaPlayer { name = context.Resources.GetResourceEntryName(resid) };

		public void Start() => Device.Log("sound " + name);
		public void Release() { }
	}
}
