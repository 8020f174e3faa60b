// Stand-in for Android.Views' small types (MotionEvent, KeyEvent, Keycode, ContextThemeWrapper) and Android.Views.InputMethods.
using Android.Content;
using Android.OS;

namespace Android.Views
{
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

	public sealed class MotionEvent : Java.Lang.Object
	{
		internal MotionEvent(MotionEventActions action) { Action = action; }
		public MotionEventActions Action { get; }
	}

	public enum Keycode { Unknown = 0, Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Space = 62, Enter = 66, Del = 67 }

	public enum KeyEventActions { Down = 0, Up = 1 }

	public sealed class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { }
	}

	public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2 }

	public enum LayerType { None = 0, Software = 1, Hardware = 2 }

	public class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }
		public ContextThemeWrapper(Context context, int themeResId) : base(context) { }
		public void SetTheme(int resid) { }
		public void ApplyOverrideConfiguration(Android.Content.Res.Configuration overrideConfiguration) { }
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

	public enum ShowFlags { Implicit = 1, Forced = 2 }

	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }

	public sealed class InputMethodManager : Java.Lang.Object
	{
		internal static readonly InputMethodManager Shared = new InputMethodManager();
		public static InputMethodManager FromContext(Context context) => Shared;
		/// <summary>
		/// Always returns true and shows nothing; Android returns whether the request to show the
		/// keyboard was taken.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags) => true;
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}
