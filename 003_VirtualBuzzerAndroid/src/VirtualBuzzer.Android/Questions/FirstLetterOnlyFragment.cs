/*
 * A question screen where the player answers by tapping one letter button. A tap sends the button
 * text through the protocol and dims every other letter, and the buttons stay enabled only if the
 * answer may be revised. A fresh load disables the letters until EnableOnFirstTick. Ending or
 * revealing freezes them with the chosen or correct letter highlighted.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using CYTEVIO.Client.Shared;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
	public class FirstLetterOnlyFragment : QuestionFragment
	{
		private ViewGroup _letters;
		private string _letter;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_question_firstletter, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_letters = view.FindViewById<ViewGroup>(Resource.Id.letters);

			for (var i = 0; i < _letters.ChildCount; i++)
			{
				var button = (Button)_letters.GetChildAt(i);
				// button is declared inside the loop, so each handler captures its own button.
				button.Click += (sender, args) => Send(button.Text);
			}

			base.OnViewCreated(view, savedInstanceState);
		}

		private async void Send(string letter)
		{
			try
			{
				VibrateHelper.Vibrate(0.02);
				SetLetters(letter, Question.CanReviseAnswer);
				await GameActivity.Game.Protocol.BuzzWithText(letter);
			}
			catch (Exception ex)
			{
				// A failed send clears the choice and re-enables every letter so the player can
				// try again.
				SetLetters(null, true);
				ReportException(ex);
			}
		}

		private void SetLetters(string letter, bool enable)
		{
			_letter = letter;

			for (var i = 0; i < _letters.ChildCount; i++)
			{
				var button = (Button)_letters.GetChildAt(i);
				button.Enabled = enable;
				// A null letter means no choice, so every button shows at full alpha.
				button.Alpha = letter == null || button.Text == letter ? Globals.EnabledButtonAlpha : Globals.DisabledButtonAlpha;
			}
		}

		public override void ApplyQuestionToLoadedFragment()
		{
			if (_savedInstance == null || WaitingForEnable)
			{
				SetLetters(null, false);
			}
		}

		public override void EnableOnFirstTick()
		{
			SetLetters(null, true);
		}

		public override void EndQuestion()
		{
			SetLetters(_letter, false);
		}

		public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
		{
			SetLetters(answer.Answer, false);

			if (answer.Correct)
			{
				CelebrateRightAnswer();
			}
		}
	}
}
