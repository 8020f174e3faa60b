/*
 * Base class for dialogs that adds error reporting and small HUD helpers. ReportException shows
 * the exception message in a three-second error HUD on the UI thread if the dialog still has an
 * activity, then tracks it. TrackError sends to Sentry only what ExceptionHelper.Capture accepts.
 */
using System;
using Android.Views;
using AndroidHUD;
using AndroidX.Fragment.App;
using CYTEVIO.Client.Shared.Helpers;
using Sentry;
using VirtualBuzzer.Android.Helper;
using Activity = Android.App.Activity;
using TimeSpan = System.TimeSpan;

namespace VirtualBuzzer.Dialogs
{
    internal class DialogFragmentBase : DialogFragment
    {
        protected void ReportException(Exception exc)
        {
            if(null != Activity)
            {
                Runner.RunWithLogOnUIThread(Activity, () =>
                {
                    AndHUD.Shared.Dismiss();
                    AndHUD.Shared.ShowError(Activity, exc.Message, MaskType.Black, TimeSpan.FromMilliseconds(3000));
                });
            }
            TrackError(exc);
        }

        protected void TrackError(Exception exc)
        {
            if (ExceptionHelper.Capture(exc))
                SentrySdk.CaptureException(exc);
        }

        protected void HideTitleBar()
        {
            // Window.RequestFeature takes effect only if called before the window's content is
            // set.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
        }

        protected void ShowInfo(string message)
        {
            // Any open HUD is dismissed first so the two-second toast replaces it.
            AndHUD.Shared.Dismiss();
            AndHUD.Shared.ShowToast(Activity, message, MaskType.Black, TimeSpan.FromMilliseconds(2000));
        }
    }
}
