/*
 * A buzzer question screen that also plays an image effect. It inflates its own layout and finds
 * the effect view before the base setup runs. On each question it decodes the first picture and
 * starts the effect with the remaining and total countdown times. Pausing and the answer reveal
 * are passed on to the effect view.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using CYTEVIO.DataTypes;

namespace VirtualBuzzer.Android.Questions
{
	public class BuzzerWithImageFragment : BuzzerFragment
	{
		private ImageEffectView _effectView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_buzzer_image, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_effectView = view.FindViewById<ImageEffectView>(Resource.Id.effect_view);

			base.OnViewCreated(view, savedInstanceState);
		}

		public override void ApplyQuestionToLoadedFragment()
		{
			base.ApplyQuestionToLoadedFragment();

			var picture = Question.Pictures[0];
			_effectView.StartEffect(BitmapFactory.DecodeByteArray(picture, 0, picture.Length), GameActivity.rememberTimeLeftInSeconds, Question.CountdownTime, Question.Effect);
		}

		public override void PauseShader(bool pause)
		{
			_effectView.PauseEffect(pause);
		}

		public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
		{
			_effectView.RevealAnswer();
		}
	}
}
