/*
 * A text multiple-choice screen that differs from its base only in the six-answer layout it
 * inflates.
 */
using Android.OS;
using Android.Views;

namespace VirtualBuzzer.Android.Questions
{
	public class MultipleChoiceSixFragment : MultipleChoiceTextFragment
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_multiple_choice_six, container, false);
		}
	}
}
