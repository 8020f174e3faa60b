/*
 * Picture-answer question on layout_three_pictures; OnlyImagesFragment skips canvases this layout
 * does not contain.
 */
using Android.OS;
using Android.Views;

namespace VirtualBuzzer.Android.Questions
{
	public class OnlyImagesThreeFragment : OnlyImagesFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_three_pictures, container, false);
		}
	}
}
