/*
 * Lets the player enter a name and join a game over Wi-Fi, either through an automatic server
 * search or, after a hidden unlock, through a typed IP address. Lifecycle callbacks drive the
 * search: OnResume starts it when Wi-Fi is present, connectivity changes restart or stop it, and
 * OnPause and OnDestroyView stop it. A multicast lock is held while searching and released when
 * the search stops. Both connect paths first check the name and save it.
 */
using System;
using System.Linq;
using AndroidX.Fragment.App;
using Android.Net.Wifi;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using CYTEVIO.Client.Shared;
using Android.Runtime;
using Android.Content;
using VirtualBuzzer.Android.Helper;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Exception = System.Exception;
using Debug = System.Diagnostics.Debug;
using Android.App;
using AndroidX.AppCompat.App;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace VirtualBuzzer.Android
{
	public class LoginFragment : BaseFragment
	{
		/// <summary>
		/// Created in OnCreateView only when null, so the same instance survives the view being
		/// destroyed and rebuilt.
		/// </summary>
		private WifiConnectionAndroid _wifiConnection;
		private EditText _playernameEditText;
		private EditText _ipAddressEditText;
		private Button _pinButton;
		public Button WifiButton;
		private int _touchCount;
		private WifiManager.MulticastLock _multicastLock;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (_wifiConnection == null)
			{
				_wifiConnection = new WifiConnectionAndroid(this);
			}
			return inflater.Inflate(Resource.Layout.fragment_login, container, false);
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// The trimmed name is stored under "p_name" so OnViewCreated can restore it after
			// recreation, in place of the value from preferences.
			outState.PutString("p_name", _playernameEditText.Text.Trim());
			base.OnSaveInstanceState(outState);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_ipAddressEditText = view.FindViewById<EditText>(Resource.Id.tvIpAdress);
			// The manual IP field stays hidden until Bottom_Logo_Click unlocks it, and OnResume
			// only starts the automatic search while it is hidden.
			_ipAddressEditText.Visibility = ViewStates.Gone;
			_ipAddressEditText.Text = string.Empty;
			_ipAddressEditText.TextChanged += _ipAddressEditText_TextChanged;

			_playernameEditText = view.FindViewById<EditText>(Resource.Id.EditText_Playername);
			_playernameEditText.Text = MainActivity.Current.GetPreferences(FileCreationMode.Private).GetString("Playername", string.Empty);

			// The disconnect flag is used once: the error is shown and the flag is cleared, so the
			// next view creation does not show it again.
			if (MainActivity.IsDisconnected)
			{
				MainActivity.ShowDisconnectException();
				MainActivity.IsDisconnected = false;
			}

			if (savedInstanceState != null)
			{
				_playernameEditText.Text = savedInstanceState.GetString("p_name");
			}

			WifiButton = view.FindViewById<Button>(Resource.Id.ButtonWifi);
			WifiButton.Enabled = false;
			WifiButton.Click += WifiButton_Click;

			_pinButton = view.FindViewById<Button>(Resource.Id.ButtonPin);
			_pinButton.Click += (sender, eventArgs) =>
			{
				var main = MainActivity.Current as MainActivity;
				if (IsValidUsername())
				{
					main?.ChangeToFragment(main._loginPin);
				}
			};

			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

			view.FindViewById<View>(Resource.Id.ThreeLines).Click += Bottom_Logo_Click;

			Runner.DelayAsync(500, () =>
			{
				if (IsFragmentSafe)
				{
					AnimatorHelper.StartPulsing(View.FindViewById<ImageView>(Resource.Id.topShine), View.FindViewById<ImageView>(Resource.Id.topLogo));
				}
			});

			_touchCount = 0;
			base.OnViewCreated(view, savedInstanceState);
		}

		private void _ipAddressEditText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (_ipAddressEditText.Text.Split('.').Length == 4)
			{
				var connectToIp = $@"http://{_ipAddressEditText.Text}:8080";
				_wifiConnection.ConnectServerUrl = connectToIp;
				_wifiConnection.StartSearch();
			}
		}

		private void Bottom_Logo_Click(object sender, EventArgs e)
		{
			_touchCount++;
			// Unlocking happens on the 11th tap. The QR buttons are hidden and the IP field is
			// shown. The handler unsubscribes, so further taps do nothing, and the automatic
			// search stops.
			if (_touchCount > 10)
			{
				var qrCodeButtons = View.FindViewById<View>(Resource.Id.layoutQRCodeButtons);
				if (qrCodeButtons != null)
				{
					qrCodeButtons.Visibility = ViewStates.Gone;
				}
				_ipAddressEditText.Visibility = ViewStates.Visible;
				(sender as View).Click -= this.Bottom_Logo_Click;
				StopSearch();
			}
		}

		private async void WifiButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (IsValidUsername())
				{
					// A typed address replaces the server URL. If the field is empty,
					// ConnectOnWifi uses whatever URL the connection already holds.
					if (!string.IsNullOrEmpty(_ipAddressEditText.Text))
					{
						var connectToIp = $@"http://{_ipAddressEditText.Text}:8080";
						_wifiConnection.ConnectServerUrl = connectToIp;
					}

					await GameActivity.Game.ConnectOnWifi(_wifiConnection);
				}
			}
			catch (Exception exception)
			{
				ReportException(exception);
			}
		}

		/// <summary>
		/// Besides checking the name, this sets the game's player name and commits it to
		/// preferences under "Playername". An empty or all-whitespace name shows a toast and
		/// returns false.
		/// </summary>
		public bool IsValidUsername()
		{
			if (string.IsNullOrEmpty(_playernameEditText.Text.Trim()))
			{
				Toast.MakeText(MainActivity.Current, Resources.GetString(Resource.String.Need_Valid_Playername), ToastLength.Short).Show();
				return false;
			}
			GameActivity.Game.Playername = _playernameEditText.Text.Trim();
			Activity.GetPreferences(FileCreationMode.Private).Edit().PutString("Playername", GameActivity.Game.Playername).Commit();

			return true;
		}

		public override void OnResume()
		{
			// Without a Wi-Fi profile a toast asks for Wi-Fi and the button is disabled; no search
			// starts.
			if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
			{
				if (_ipAddressEditText.Visibility == ViewStates.Gone)
				{
					StartSearch();
				}
			}
			else
			{
				Toast.MakeText(Activity, Resources.GetString(Resource.String.Please_Connect_Wifi), ToastLength.Long).Show();
				WifiButton.Enabled = false;
			}
			base.OnResume();
		}

		private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			if (_wifiConnection == null || Activity == null || WifiButton == null)
			{
				return;
			}

			try
			{
				var isWifi = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);

				// Requiring that no scan is running and that the window has focus stops repeated
				// events from restarting a search that is under way, or from starting one while
				// the screen is not in front.
				if (isWifi && !_wifiConnection.IsScanning && Activity.HasWindowFocus)
				{
					_wifiConnection.Reset();
					_wifiConnection.StartSearch();
				}

				if (!isWifi)
				{
					StopSearch();
					WifiButton.Enabled = false;
				}
			}
			catch (Exception exception)
			{
				TrackError(exception);
			}
		}

		public override void OnPause()
		{
			base.OnPause();

			try
			{
				StopSearch();
			}
			catch { }
		}

		private async void StartSearch()
		{
			try
			{
				try
				{
					if (_multicastLock == null)
					{
						var wifi = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
						// The lock is created once and reused. If acquiring it fails, the error is
						// only tracked and the search still starts.
						_multicastLock = wifi?.CreateMulticastLock("quizapp");
					}
					_multicastLock?.Acquire();
				}
				catch (Exception exception)
				{
					TrackError(exception);
				}

				await Task.Delay(500);
				_wifiConnection.Reset();
				_wifiConnection.StartSearch();
			}
			catch (Exception exception)
			{
				TrackError(exception);
			}
		}

		private void StopSearch()
		{
			_wifiConnection.StopSearch();
			// The lock is released only while it is held, so StopSearch can be called from several
			// paths in a row without releasing an unheld lock.
			if (_multicastLock?.IsHeld == true)
			{
				_multicastLock.Release();
			}
		}

		public override void OnDestroyView()
		{
			try
			{
				// Unsubscribing from the static connectivity event stops it from calling into this
				// fragment after its view is gone.
				Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
				StopSearch();
			}
			catch (Exception exception)
			{
				TrackError(exception);
			}

			base.OnDestroyView();
		}
	}
}
