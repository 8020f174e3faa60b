/*
 * Hosts a toolbar, a navigation drawer and one content frame, and swaps fragments into the frame
 * on menu picks and back presses. The login and PIN fragments are reused fields, while the other
 * screens are created fresh on each selection. On creation it publishes itself through static
 * properties that fragments use, starts error reporting, and asks Google Play for an immediate
 * update if one is available.
 */
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Content;
using Google.Android.Material.Navigation;
using AndroidX.DrawerLayout.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using CYTEVIO.Client.Shared;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using Activity = Android.App.Activity;
using Result = Android.App.Result;
using Fragment = AndroidX.Fragment.App.Fragment;
using Sentry;
using VirtualBuzzer.Android.Helper;
using Android.Content.PM;
using Plugin.StoreReview;
using AndroidHUD;
using System;
using Android.Runtime;
using Xamarin.Google.Android.Play.Core.AppUpdate;
using Xamarin.Google.Android.Play.Core.Install;
using XamarinPlayCore = Xamarin.Google.Android.Play.Core;

namespace VirtualBuzzer.Android
{	
	[global::Android.App.ActivityAttribute(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
		/// <summary>
		/// The same instances are reused on every switch, so LoginFragment keeps its Wi-Fi
		/// connection object between visits.
		/// </summary>
		public readonly LoginFragment _login = new LoginFragment();
		public readonly LoginPinFragment _loginPin = new LoginPinFragment();

		BaseFragment currentFragment;

		private IAppUpdateManager _appUpdateManager;
		private const int UpdateRequestCode = 1001;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// On recreation the fragment manager restores the shown fragment, so the login screen
			// is added only on a fresh start.
			if (savedInstanceState == null)
			{
				ChangeToFragment(_login);
			}
						
			// LoginFragment reads preferences and shows toasts through Current, and the disconnect
			// message is shown on Main.
			Current = this;

			Main = this;

			SetContentView(Resource.Layout.activity_main);

			var toolbar = FindViewById<Toolbar>(Resource.Id.toolBar);
			SetSupportActionBar(toolbar);

			DrawerLayout drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			var toggle = new ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
			drawer.AddDrawerListener(toggle);
			toggle.SyncState();

            FindViewById<NavigationView>(Resource.Id.nav_view)
				.SetNavigationItemSelectedListener(this);

			try
			{
				// Errors during setup are swallowed, so a failure in error reporting cannot stop
				// the activity from starting.
				SentryXamarin.Init(options =>
				{
					options.Dsn = "<SENTRY_DSN>";
					options.Debug = false;
					options.TracesSampleRate = Globals.SentrySampleRate;
				});
			}
			catch { }

			_appUpdateManager = AppUpdateManagerFactory.Create(this);
            CheckForUpdate();
        }

		#region Google Play Core Update

		private void CheckForUpdate()
		{
			// Only a success listener is attached, so a failed lookup just leaves the app running
			// without an update prompt.
			_appUpdateManager.AppUpdateInfo
				.AddOnSuccessListener(new UpdateSuccessListener(this, _appUpdateManager));
		}

		private class UpdateSuccessListener : Java.Lang.Object, XamarinPlayCore.Tasks.IOnSuccessListener
		{
			private readonly Activity _activity;
			private readonly IAppUpdateManager _appUpdateManager;

			public UpdateSuccessListener(Activity activity, IAppUpdateManager appUpdateManager)
			{
				_activity = activity;
				_appUpdateManager = appUpdateManager;
			}

			public void OnSuccess(Java.Lang.Object result)
			{
				if (result is AppUpdateInfo appUpdateInfo)
				{
					if (appUpdateInfo.UpdateAvailability() == UpdateAvailability.UpdateAvailable &&
						appUpdateInfo.IsUpdateTypeAllowed(AppUpdateType.Immediate))
					{
						_appUpdateManager.StartUpdateFlowForResult(
							appUpdateInfo,
							AppUpdateType.Immediate,
							_activity,
							UpdateRequestCode);
					}
				}
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == UpdateRequestCode)
			{
				// Any result other than OK for the update request is only logged, with the result
				// code in the text.
				if (resultCode != Result.Ok)
				{
					Logger.TrackEvent(string.Format(
						"Update flow failed! User canceled or update encountered an issue. ({0})",
						resultCode));
				}
			}
		}
		#endregion

		protected override void OnDestroy()
		{
			AndHUD.Shared.Dismiss();
			// Main is cleared only if it still points here, so a newer instance that has already
			// replaced it keeps its reference.
			if (Main == this)
			{
				Main = null;
			}
			base.OnDestroy();
		}

		static public AppCompatActivity Current { get; set; }

        static public AppCompatActivity Main { get; set; }

		static public bool IsDisconnected { get; set; }

        [Obsolete]
		public override void OnBackPressed()
		{
			DrawerLayout drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			// The order matters. Back-stack entries are popped first. Next, any screen other than
			// login returns to login while the drawer is closed. An open drawer is then closed.
			// Only on the login screen with the drawer closed does the default run, which finishes
			// the activity. ChangeToFragment adds no back-stack entries.
			if (SupportFragmentManager.BackStackEntryCount > 0)
			{
				SupportFragmentManager.PopBackStack();
			}
			else if (currentFragment != _login && !drawer.IsDrawerOpen((int)GravityFlags.Start))
			{
				ChangeToFragment(_login);
			}
			else if (drawer.IsDrawerOpen((int)GravityFlags.Start))
			{
				drawer.CloseDrawer((int)GravityFlags.Start);
			}
			else
			{
				base.OnBackPressed();
			}
		}

		public bool OnNavigationItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Resource.Id.nav_rate)
			{
				// Rating opens the store page and leaves the current fragment in place. Any
				// unknown item id falls back to the login screen.
				CrossStoreReview.Current.OpenStoreReviewPage("com.example.virtualbuzzer");
			}
			else
			{
				BaseFragment fragment;
				if (id == Resource.Id.nav_settings)
				{
					fragment = new SettingsFragment();
				}
				else if (id == Resource.Id.nav_terms)
				{
					fragment = new TermsFragment();
				}
				else if (id == Resource.Id.nav_about)
				{
					fragment = new AboutFragment();
				}
				else if (id == Resource.Id.nav_privacy)
				{
					fragment = new PrivacyFragment();
				}
				else
				{
					fragment = _login;
				}

				ChangeToFragment(fragment);
			}
			HideKeyboard();
			FindViewById<DrawerLayout>(Resource.Id.drawer_layout).CloseDrawer((int)GravityFlags.Start);
			return true;
		}

		public static void ShowDisconnectException()
		{
			// This needs Main to be set. The overlay blocks the screen behind a black mask for
			// three seconds, and OnDestroy dismisses it if it is still showing.
			AndHUD.Shared.ShowError(Main, Main.Resources.GetString(Resource.String.Disconnected), MaskType.Black, TimeSpan.FromSeconds(3));
		}

		public void ChangeToFragment(BaseFragment newFragment)
		{
			currentFragment = newFragment;
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.contentFrame, currentFragment).Commit();
		}

		private void HideKeyboard()
		{ 
			InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
			// The window token comes from the focused view, so nothing is hidden when no view has
			// focus.
			if (CurrentFocus != null)
			{
				inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
			}
		}
	}
}
