/*
 * An image-only answer screen that differs from its base only in the four-picture layout it
 * inflates.
 */
using Android.OS;
using Android.Views;

namespace VirtualBuzzer.Android.Questions
{
	public class OnlyImagesFourFragment : OnlyImagesFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_four_pictures, container, false);
		}
	}
}
