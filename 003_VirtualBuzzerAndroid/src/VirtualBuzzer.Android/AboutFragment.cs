/*
 * Shows the about screen: the app's version and build number, and an underlined link text that
 * opens a web page in whatever app handles a view intent when tapped.
 */
using Android.Views;
using Android.Widget;
using Android.OS;
using static Xamarin.Essentials.AppInfo;
using Exception = System.Exception;
using Android.Graphics;
using Android.Content;
using Android.Net;

namespace VirtualBuzzer.Android
{
	public class AboutFragment : BaseFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_about, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			var textViewVersion = View.FindViewById<TextView>(Resource.Id.TextView_Version);
			var textViewWeb = View.FindViewById<TextView>(Resource.Id.titleMail2);
			textViewWeb.PaintFlags |= PaintFlags.UnderlineText;
			// Version and build are joined with the word build, e.g. "2.1 build 45".
			textViewVersion.Text = VersionString + " build " + BuildString;

			textViewWeb.Click += (sender, eventArgs) =>
			{
				try
				{
					// Starting the view intent can throw when no app can open the address, so the
					// catch reports the error instead of letting the tap crash the app.
					using (var intent = new Intent(Intent.ActionView))
					{
						intent.SetData(Uri.Parse("https://www.buzzer-vendor.example/"));
						Activity.StartActivity(intent);
					}
				}
				catch (Exception exception)
				{
					ReportException(exception);
				}
			};
		}
	}
}
