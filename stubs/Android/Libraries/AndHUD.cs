// Stand-in for the AndroidHUD library (AndHUD): its status, toast, error and image HUDs show their text on the screen dump.
using System;
using Android.Content;
using Android.StandIn;

namespace AndroidHUD
{
	public enum MaskType { None = 1, Clear, Black }

	public class AndHUD
	{
		int shown;

		public static AndHUD Shared { get; } = new AndHUD();

		/// <summary>
		/// Progress, mask, placement and the click and cancel callbacks are ignored here; AndHUD
		/// draws them and calls the callbacks on tap or cancel.
		/// </summary>
		public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null) =>
			Put(status, timeout);

		public void ShowToast(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, bool centered = true) =>
			Put(status, timeout);

		public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null) =>
			Put(status, timeout);

		public void ShowImage(Context context, int drawableResourceId, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null, Action<Android.App.Dialog> prepareDialogCallback = null) =>
			Put(status, timeout);

		public void Dismiss(Context context = null)
		{
			lock (this) shown++;
			Device.SetOverlay("hud", null);
		}

		void Put(string status, TimeSpan? timeout)
		{
			int id;
			lock (this) id = ++shown;
			Device.SetOverlay("hud", status ?? "");
			if (timeout is TimeSpan t)
				UiThread.Post(() => { lock (this) if (id != shown) return; Device.SetOverlay("hud", null); }, (long)t.TotalMilliseconds);
		}
	}
}
