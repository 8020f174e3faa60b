/*
 * Android side of the Wi-Fi connection logic. Every UI effect is posted to the current main
 * activity's UI thread: toasts, error overlays and enabling or disabling the login screen's Wi-Fi
 * button. Exceptions thrown inside those posted callbacks are sent to Sentry or ignored instead of
 * being rethrown. Disabling the button also clears the server URL and starts a new search.
 */
using Android.Content;
using Android.Net.Wifi;
using Android.Runtime;
using Android.Widget;
using AndroidHUD;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using System;
using System.Linq;
using System.Net.WebSockets;
using Xamarin.Essentials;

namespace VirtualBuzzer.Android;

public class WifiConnectionAndroid : WifiConnection
{
    private readonly LoginFragment _login;
    /// <summary>
    /// Time the Wi-Fi failure overlay was last shown. MinValue makes the first failure always pass
    /// the 30-second check.
    /// </summary>
    private DateTime _lastShownMessage = DateTime.MinValue;
    
    public WifiConnectionAndroid(LoginFragment login)
    {
        _login = login;

        // On an emulator, the server URL is set to a fixed value when the object is created.
        if (EmulatorDetection.isEmulator(false))
        {
            ConnectServerUrl = "http://192.168.0.12:8080";
        }
    }

    protected override bool ShowMessage(string text)
    {
        MainActivity.Current.RunOnUiThread(delegate
        {
            try
            {
                Toast.MakeText(MainActivity.Current, text, ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
            }
        });

        // Always returns false; the toast is only queued at this point and may appear after the
        // method returns.
        return false;
    }

    public override void ShowError(Exception exception)
    {
        if (exception == null)
        {
            return;
        }

        MainActivity.Current.RunOnUiThread(delegate
        {
            try
            {
                // Only a WebSocketException with this specific HResult, on a device with no Wi-Fi
                // connection profile, gets the Wi-Fi overlay; every other error is shown as a
                // toast.
                if (exception is WebSocketException wsEx && wsEx.HResult == -2147467259 && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    // Limits the overlay to one per 30 seconds. For example, failures at 0, 10 and
                    // 35 seconds show the overlay at 0 and 35.
                    if ((DateTime.Now - _lastShownMessage).TotalSeconds > 30)
                    {
                        string text = MainActivity.Current.Resources.GetString(Resource.String.wifi_connection_failed);
                        AndHUD.Shared.ShowError(MainActivity.Current, text, MaskType.Black, TimeSpan.FromSeconds(10.0));
                        _lastShownMessage = DateTime.Now;
                    }
                }
                else
                {
                    Toast.MakeText(MainActivity.Current.ApplicationContext, Utils.GetExceptionMessage(exception), ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
            }
        });
    }

    protected override void EnableWifiButton()
    {
        MainActivity.Current.RunOnUiThread(delegate
        {
            _login.WifiButton.Enabled = true;
        });
    }

    public override void DisableWifiButton()
    {
        // The URL is cleared and the button is disabled on the UI thread, and StartSearch is then
        // called on the calling thread.
        ConnectServerUrl = "";

        MainActivity.Current.RunOnUiThread(delegate
        {
            _login.WifiButton.Enabled = false;
        });

        StartSearch();
    }

    public override void ShowWifiConnectionFoundMessage(string atUrl)
    {
        // Nothing is shown without a current main activity, and failures while showing the toast
        // are ignored.
        if (MainActivity.Current != null)
        {
        MainActivity.Current.RunOnUiThread(delegate
        {
            try
            {
                string text = MainActivity.Current.Resources.GetString(Resource.String.wifi_connection_found);
                Toast.MakeText(MainActivity.Current, text, ToastLength.Short).Show();
            }
            catch
            {
                // ignored
            }
        });
        }
    }
}
