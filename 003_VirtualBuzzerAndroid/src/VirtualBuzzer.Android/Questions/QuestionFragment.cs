/*
 * Base for question screens. It holds the current QuestionSummary and runs a fixed sequence:
 * ApplyQuestion or OnStart calls PrepareQuestion, which lets the subclass apply the question, arms
 * a one-shot enable flag, then animates in or hides answers. With no countdown, input is enabled
 * at once; otherwise the first CountdownTick calls EnableOnFirstTick. RevealAnswer turns answer
 * letters into keypad keys before handing off to the subclass, and the enable flag survives
 * recreation through the saved bundle.
 */
using System;
using System.Windows.Input;
using Android.OS;
using Android.Runtime;
using Android.Views;
using CYTEVIO.Client.Shared.Enums;
using static CYTEVIO.Client.Shared.KeypadProtocol;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
	public abstract class QuestionFragment : BaseFragment
	{
		public abstract void ApplyQuestionToLoadedFragment();
		public abstract void EndQuestion();
		public abstract void RevealAnswerToLoadedFragment(CorrectAnswer answer);
		protected int layout;
		protected bool FragmentReady;
		protected KeypadKey[] RightAnswer;
		protected string RightAnswerText;
		/// <summary>
		/// One-shot flag: set by a fresh PrepareQuestion and cleared by the first countdown tick
		/// that enables input.
		/// </summary>
		private bool _enableOnFirstTick;

		protected QuestionSummary Question;

		public enum AnswerStateType
		{
			None,
			Right,
			Wrong,
			Selected
		}

		public virtual void PauseShader(bool pause)
		{ 
			
		}

		/// <summary>
		/// Clears the flag before enabling; if EnableOnFirstTick throws, the flag is set again so
		/// the next tick retries.
		/// </summary>
		public virtual void CountdownTick(int timeLeftSec)
		{
			if (_enableOnFirstTick)
			{
				_enableOnFirstTick = false;

				try
				{
					EnableOnFirstTick();
				}
				catch
				{
					_enableOnFirstTick = true;
				}
			}
		}

		public virtual void PauseQuestion() { }
		public virtual void ResumeQuestion() { }

		public virtual void OnKeyDown([GeneratedEnum] Keycode keyCode) { }
		public virtual void OnKeyUp([GeneratedEnum] Keycode keyCode) { }

		public virtual void EnableOnFirstTick()
		{ 
			
		}

		protected bool WaitingForEnable => _enableOnFirstTick;

		public override void OnStart()
		{
			try
			{
				base.OnStart();

				FragmentReady = true;

				// Keeps a question already given through ApplyQuestion and falls back to the
				// protocol's current question only when none is set.
				Question ??= GameActivity.Game.Protocol.CurrentQuestion;

				PrepareQuestion(allowAnimateIn: true);
			}
			catch (Exception e)
			{
				Logger.LogException(e);
			}
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			Question ??= GameActivity.Game.Protocol.CurrentQuestion;

			if (savedInstanceState != null)
			{
				_savedInstance = savedInstanceState;
			}

			if (_savedInstance != null)
			{
				// The flag is read only when the marker key written by OnSaveInstanceState is
				// present.
				if (_savedInstance.ContainsKey(GetType().Name))
				{
					_enableOnFirstTick = _savedInstance.GetBoolean("enableonfirsttick");
				}
			}

			base.OnViewCreated(view, savedInstanceState);
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			outState.PutBoolean(GetType().Name, true);
			outState.PutBoolean("enableonfirsttick", _enableOnFirstTick);
		}

		/// <summary>
		/// Each letter maps to a key, and anything outside A to F, lower case included, becomes
		/// KeyUnknown. For example, "CA" gives [KeyC, KeyA].
		/// </summary>
		public virtual void RevealAnswer(CorrectAnswer answer)
		{
			RightAnswer = new KeypadKey[answer.Answer.Length];

			for (int i = 0; i < answer.Answer.Length; i++)
			{
				switch (answer.Answer[i])
				{
					case 'A':
						RightAnswer[i] = KeypadKey.KeyA;
						break;
					case 'B':
						RightAnswer[i] = KeypadKey.KeyB;
						break;
					case 'C':
						RightAnswer[i] = KeypadKey.KeyC;
						break;
					case 'D':
						RightAnswer[i] = KeypadKey.KeyD;
						break;
					case 'E':
						RightAnswer[i] = KeypadKey.KeyE;
						break;
					case 'F':
						RightAnswer[i] = KeypadKey.KeyF;
						break;
					default:
						RightAnswer[i] = KeypadKey.KeyUnknown;
						break;
				}
			}

			RightAnswerText = answer.Answer;

			RevealAnswerToLoadedFragment(answer);
		}

		public virtual void ApplyQuestion(QuestionSummary newQuestion, bool allowAnimateIn)
		{
			// Dropping the saved bundle makes PrepareQuestion treat the new question as fresh and
			// arm the enable flag.
			_savedInstance = null;

			Question = newQuestion;
			RightAnswerText = string.Empty;

			// Before OnStart the question is only stored; OnStart prepares it later.
			if (!FragmentReady)
			{
				return;
			}

			PrepareQuestion(allowAnimateIn);
		}

		private void PrepareQuestion(bool allowAnimateIn = true)
		{
			// The subclass runs before the flag is armed, so its WaitingForEnable check still sees
			// the previous value.
			ApplyQuestionToLoadedFragment();

			if (_savedInstance == null)
			{
				_enableOnFirstTick = true;
			}

			if (allowAnimateIn)
			{
				// Hidden-answer questions and these input types call HideAnswers(null) instead of
				// animating in.
				if (Question.HideAnswers ||
				    Question.InputType == QuestionSummary.InputTypeEnum.TrueFalse ||
				    Question.InputType == QuestionSummary.InputTypeEnum.FourOptionsTwoColumns ||
				    Question.InputType == QuestionSummary.InputTypeEnum.FourOptionsColourOptions ||
				    Question.InputType == QuestionSummary.InputTypeEnum.FourOptionsSafeQuestion)
				{
					HideAnswers(null);
				}
				else
				{
					AnimateIn(delayMs: 0);
				}
			}

			if (GameActivity.Game.Protocol.HiddenAnswers != null)
			{
				HideAnswers(GameActivity.Game.Protocol.HiddenAnswers);
			}

			// A zero countdown enables input at once without waiting for a tick.
			if (Question.CountdownTime == 0)
			{
				EnableOnFirstTick();
			}
		}

		public virtual void AnimateIn(int delayMs)
		{
			if (View != null)
			{
				AnimatorHelper.SlideIn(View, 500, delayMs: delayMs);
			}
		}

		public virtual void HideAnswers(int [] answersToHide)
		{

		}

		public void CelebrateRightAnswer()
		{
			(MainActivity.Current as GameActivity)?.PlayLottie(SpecialEvents.PlayerGivesCorrectAnswer, 1f);
		}
	}
}
