// Stand-in for Android.Content.Intent and the dialog-interface types of Android.Content.
using System;

namespace Android.Content
{
	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionMain = "android.intent.action.MAIN";

		public Intent(string action) { Action = action; }
		/// <summary>
		/// The context is ignored and only the type is kept; Android builds a ComponentName from
		/// both.
		/// </summary>
		public Intent(Context context, Type type) { Component = type; }

		public string Action { get; }
		public Type Component { get; }
		public Android.Net.Uri Data { get; private set; }

		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
	}

	public interface IDialogInterface : Android.Runtime.IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { }
	}
}
