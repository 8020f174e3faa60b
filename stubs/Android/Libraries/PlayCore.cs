// Stand-in for Xamarin.Google.Android.Play.Core (in-app updates): the store answers "no update available".
using Android.App;
using Android.Content;
using Android.StandIn;
using Xamarin.Google.Android.Play.Core.Install;
using Xamarin.Google.Android.Play.Core.Tasks;

namespace Xamarin.Google.Android.Play.Core.Install
{
	public static class UpdateAvailability
	{
		public const int UpdateNotAvailable = 1;
		public const int UpdateAvailable = 2;
	}

	public static class AppUpdateType
	{
		public const int Immediate = 1;
	}
}

namespace Xamarin.Google.Android.Play.Core.Tasks
{
	public interface IOnSuccessListener
	{
		void OnSuccess(Java.Lang.Object result);
	}

	public class Task : Java.Lang.Object
	{
		readonly Java.Lang.Object result;

		internal Task(Java.Lang.Object result) { this.result = result; }

		public Task AddOnSuccessListener(IOnSuccessListener listener)
		{
			UiThread.Post(() => listener.OnSuccess(result));
			return this;
		}
	}
}

namespace Xamarin.Google.Android.Play.Core.AppUpdate
{
	public interface IAppUpdateManager
	{
		Task AppUpdateInfo { get; }
		bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode);
	}

	public static class AppUpdateManagerFactory
	{
		public static IAppUpdateManager Create(Context context) => new AppUpdateManager();
	}

	class AppUpdateManager : IAppUpdateManager
	{
		public Task AppUpdateInfo
		{
			get
			{
				Device.Log("store: no update available");
				return new Task(new AppUpdateInfo());
			}
		}

		/// <summary>
		/// Never starts a flow and returns false; Play Core opens the update screen and returns
		/// true when it does.
		/// </summary>
		public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode) => false;
	}

	public class AppUpdateInfo : Java.Lang.Object
	{
		public int UpdateAvailability() => Install.UpdateAvailability.UpdateNotAvailable;
		public bool IsUpdateTypeAllowed(int appUpdateType) => false;
	}
}
