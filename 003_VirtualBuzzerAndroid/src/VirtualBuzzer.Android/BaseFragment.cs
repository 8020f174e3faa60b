/*
 * Base fragment that gives subclasses shared error reporting, tooltip cleanup and a lifecycle
 * check. Errors reach Sentry only when the shared helper accepts them, and ReportException also
 * shows them in a three-second error HUD.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using AndroidHUD;
using Com.Tomergoldst.Tooltips;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using Sentry;
using Xamarin.Essentials;
using Com.Airbnb.Lottie;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android
{
	public class BaseFragment : AndroidX.Fragment.App.Fragment
	{
		protected ToolTipsManager _toolTipsManager;
		protected static Bundle _savedInstance = null;

		protected void TrackError(Exception exc)
		{
			if (ExceptionHelper.Capture(exc))
				SentrySdk.CaptureException(exc);
		}

		protected void ClearTooltip()
		{
            try
            {
				// The Handle check skips a manager whose native peer is gone. Any exception is
				// only tracked.
				if (null != _toolTipsManager && _toolTipsManager.Handle != IntPtr.Zero)
					_toolTipsManager.Clear();
			}
            catch(Exception exc)
            {
                TrackError(exc);
            }
		}

		public override void OnDestroy()
		{
			try
			{
				// The manager is cleared, disposed and set to null, so later ClearTooltip calls do
				// nothing. Errors are swallowed so base.OnDestroy still runs.
				if (null != _toolTipsManager && _toolTipsManager.Handle != IntPtr.Zero)
				{
					_toolTipsManager.Clear();
					_toolTipsManager.Dispose();
					_toolTipsManager = null;
				}
			}
			catch { }
			base.OnDestroy();
		}

		protected bool IsFragmentSafe
		{
			get
			{
				return !IsRemoving && Activity != null && !IsDetached && IsAdded && View != null;
			}
		}

		protected void ReportException(Exception exc)
		{
			TrackError(exc);
			// Falls back to MainActivity.Current when the fragment has no activity.
			AndHUD.Shared.ShowError(Activity ?? MainActivity.Current, Utils.GetExceptionMessage(exc), MaskType.Black, TimeSpan.FromMilliseconds(3000));
		}
	}
}
