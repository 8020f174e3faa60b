/*
 * Picture-answer question on layout_pictures; OnlyImagesFragment handles registration, picture
 * loading and animation.
 */
using Android.OS;
using Android.Views;
using VirtualBuzzer.Android.Questions;

namespace VirtualBuzzer.Android.Questions
{
	public class OnlyImagesSixFragment : OnlyImagesFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_pictures, container, false);
		}
	}
}
