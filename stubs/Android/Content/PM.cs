// Stand-in for Android.Content.PM: the enums activity attributes name, and the package manager.
namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	/// <summary>
	/// Has no members in this stub.
	/// </summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Shared = new PackageManager();
	}
}
