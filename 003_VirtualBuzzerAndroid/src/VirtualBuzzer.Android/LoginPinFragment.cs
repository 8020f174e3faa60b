/*
 * Fragment where a player enters a PIN to join a quiz game. It restores the typed PIN after
 * recreation and treats the keyboard's Done action as a login click when the PIN is valid. Logging
 * in checks the PIN and player name, then resolves the server URL from a saved preference, from
 * the PIN itself, or through an HTTP lookup, in that order. It then connects through the shared
 * game, reports failures as toasts and always resets the connecting flag.
 */
using System;
using System.Net;
using System.Net.Http;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android
{
  public class LoginPinFragment : BaseFragment
  {
    EditText _pinTextView;
    Button _loginButton;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      return inflater.Inflate(Resource.Layout.fragment_login_pin, container, false);
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
      base.OnViewCreated(view, savedInstanceState);

      _pinTextView = View.FindViewById<EditText>(Resource.Id.pincode);
      _pinTextView.EditorAction += _pinTextView_EditorAction;

      // Puts back the PIN saved by OnSaveInstanceState.
      if (savedInstanceState != null)
      {
        _pinTextView.Text = savedInstanceState.GetString("pin");
      }

      _loginButton = View.FindViewById<Button>(Resource.Id.login);
      _loginButton.Click += PinLoginButton_Click;
      View.FindViewById<Button>(Resource.Id.back).Click += BackButton_Click;

      // Starts the scan animation after 500 ms, only if the fragment is still usable by then.
      Runner.DelayAsync(500, () =>
      {
        if (IsFragmentSafe)
          AnimatorHelper.StartPulsing(View.FindViewById<ImageView>(Resource.Id.img_pin_scan), View.FindViewById<ImageView>(Resource.Id.img_pin_scan_frame));
      });
    }

    private void _pinTextView_EditorAction(object sender, TextView.EditorActionEventArgs e)
    {
      if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
      {
        // Invalid PINs are ignored here, with no toast, unlike a direct button click.
        if (PinCode.IsValid(_pinTextView.Text.Trim()))
        {
          _loginButton.PerformClick();
        }
      }
    }

    private void BackButton_Click(object sender, System.EventArgs e)
    {
      try
      {
        // Tries three ways to reach the main activity; if all are null, the click does nothing.
        var act = (Activity as MainActivity) ?? (MainActivity.Main as MainActivity) ?? (MainActivity.Current as MainActivity);
        act?.ChangeToFragment(act._login);
      }
      catch (System.Exception ex)
      {
        ReportException(ex);
      }
    }

    private async void PinLoginButton_Click(object sender, System.EventArgs e)
    {
      var pin = _pinTextView.Text.Trim();
      var url = string.Empty;

      try
      {
        if (!PinCode.IsValid(pin))
        {
          Toast.MakeText(Activity, Resources.GetString(Resource.String.WifiConnect_PinCode_0000), ToastLength.Short)?.Show();
          return;
        }

        if (string.IsNullOrWhiteSpace(GameActivity.Game.Playername))
        {
          Toast.MakeText(Activity, Resources.GetString(Resource.String.No_NameEntered), ToastLength.Short)?.Show();
          return;
        }

        // Each source is tried only when the previous one produced an empty URL.
        url = Activity.GetPreferences(global::Android.Content.FileCreationMode.Private).GetString("ServerUrl", string.Empty);
        if (string.IsNullOrEmpty(url)) url = CYTEVIO.DataTypes.PinCode.UrlFromServerCode(CYTEVIO.DataTypes.PinCode.Decode(pin));
        if (string.IsNullOrEmpty(url))
        {
          using (var client = new WebClient())
          {
            url = await client.DownloadStringTaskAsync("https://www.quizserver.example/GetServerUrl?Pin=" + pin);
          }
        }

        // An empty result from all three sources ends the attempt with a message naming the PIN.
        if (string.IsNullOrEmpty(url))
        {
          Toast.MakeText(Activity, string.Format(Resources.GetString(Resource.String.CouldntConnectServer_Specified), pin), ToastLength.Short)?.Show();
          return;
        }

        await GameActivity.Game.Connect(url, _pinTextView.Text, GameActivity.Game.Playername, null);
      }
      catch (HttpRequestException httpEx)
      {
        ReportHTTPException(pin, httpEx);
      }
      catch (System.Exception ex)
      {
        try
        {
          // If the failure came before any URL was found, the PIN message is shown; otherwise the
          // exception text is included.
          if (string.IsNullOrEmpty(url))
          {
            Toast.MakeText(Activity, string.Format(Resources.GetString(Resource.String.CouldntConnectServer_Specified), pin), ToastLength.Long)?.Show();
            return;
          }

          var exText = $"{Resources.GetString(Resource.String.CouldntConnectServer)} - {ex.Message}";

          Toast.MakeText(Activity, exText, ToastLength.Long)?.Show();
        }
        catch
        {
          // ignored
        }
      }
      finally
      {
        // Runs on every path, including the early returns after validation messages.
        GameActivity.Game.ResetConnectingFlag();
      }
    }

    private void ReportHTTPException(string pin, HttpRequestException exception)
    {
      Toast.MakeText(Activity, string.Format(Resources.GetString(Resource.String.CouldntConnectServer_Specified), pin), ToastLength.Long)?.Show();
    }

    public override void OnSaveInstanceState(Bundle outState)
    {
      try
      {
        if (_pinTextView != null)
        {
          // Saves the typed text so OnViewCreated can restore it after recreation.
          outState.PutString("pin", _pinTextView.Text);
        }
      }
      catch (System.Exception e)
      {
        TrackError(e);
      }

      base.OnSaveInstanceState(outState);
    }
  }
}
