// Stand-in for Tomer Goldstein's tooltips library (ToolTipsManager, ToolTip.Builder): a shown tooltip's text is on the screen dump until cleared.
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Views;

namespace Com.Tomergoldst.Tooltips
{
	public class ToolTipsManager : Java.Lang.Object
	{
		/// <summary>
		/// The listener is dropped, so OnTipDismissed is never called; the library calls it when a
		/// tip closes.
		/// </summary>
		public ToolTipsManager(ITipListener listener) { }

		public void Show(ToolTip toolTip) => Device.SetOverlay("tooltip", toolTip.Message);
		public void Clear() => Device.SetOverlay("tooltip", null);

		public interface ITipListener
		{
			void OnTipDismissed(View view, int anchorViewId, bool byUser);
		}
	}

	public class ToolTip : Java.Lang.Object
	{
		public const int AlignCenter = 0;
		public const int GravityCenter = 0;

		ToolTip(string message) { Message = message; }

		public string Message { get; }

		public class Builder : Java.Lang.Object
		{
			readonly string message;

			public Builder(Context context, View anchorView, ViewGroup rootView, string message, int position) { this.message = message; }

			/// <summary>
			/// The builder's styling and placement setters are ignored here; the library applies
			/// them to the tooltip view.
			/// </summary>
			public Builder SetAlign(int align) => this;
			public Builder SetTextSize(int size) => this;
			public Builder SetElevation(float elevation) => this;
			public Builder SetGravity(int gravity) => this;
			public Builder SetBackgroundColor(Color color) => this;
			public Builder SetOffsetX(int offset) => this;
			public Builder SetOffsetY(int offset) => this;
			public ToolTip Build() => new ToolTip(message);
		}
	}
}
