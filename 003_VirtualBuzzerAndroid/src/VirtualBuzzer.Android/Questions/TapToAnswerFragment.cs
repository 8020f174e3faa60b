/*
 * A question screen with an image effect and one button that passes the tap to the hosting
 * GameActivity. Each question load decodes the first picture and starts the effect from the
 * remaining countdown. Pausing goes to the effect view, while ending and revealing do nothing
 * here.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using CYTEVIO.DataTypes;

namespace VirtualBuzzer.Android.Questions
{
	public class TapToAnswerFragment : QuestionFragment
	{
		private ImageEffectView _effectView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_tap_to_answer, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_effectView = view.FindViewById<ImageEffectView>(Resource.Id.effect_view);
			// The as cast makes the tap do nothing when the host is not a GameActivity or the
			// fragment is detached.
			view.FindViewById<Button>(Resource.Id.tap_to_answer).Click += (sender, args) => (Activity as GameActivity)?.HandleTapToAnswer();

			base.OnViewCreated(view, savedInstanceState);
		}

		public override void ApplyQuestionToLoadedFragment()
		{
			var picture = Question.Pictures[0];
			_effectView.StartEffect(BitmapFactory.DecodeByteArray(picture, 0, picture.Length), GameActivity.rememberTimeLeftInSeconds, Question.CountdownTime, Question.Effect);
		}

		public override void PauseShader(bool pause)
		{
			_effectView.PauseEffect(pause);
		}

		public override void EndQuestion()
		{
		}

		public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
		{
		}
	}
}
