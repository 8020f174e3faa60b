/*
 * Two fragments that inflate the same layout and load a bundled HTML page into its WebView.
 * TermsFragment loads the terms and conditions and PrivacyFragment loads the privacy policy. Both
 * inherit BaseFragment's error reporting and tooltip cleanup.
 */
using Java.Lang;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android
{
    public class TermsFragment : BaseFragment
	{
		public override global::Android.Views.View OnCreateView (global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.terms_feagment, container, false);
		}

		public override void OnViewCreated(global::Android.Views.View view, global::Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// The WebView is looked up here because View is set only after OnCreateView has
			// returned the inflated layout.
			var webView = View.FindViewById<global::Android.Webkit.WebView>(Resource.Id.webview);
			webView.LoadUrl("file:///android_asset/buzzer_terms_and_conditions.html");
		}
	}

	public class PrivacyFragment : BaseFragment
	{
		public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.terms_feagment, container, false);
		}

		public override void OnViewCreated(global::Android.Views.View view, global::Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			var webView = View.FindViewById<global::Android.Webkit.WebView>(Resource.Id.webview);
			webView.LoadUrl("file:///android_asset/buzzer_privacy_policy.html");
		}
	}
}
