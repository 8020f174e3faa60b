/*
 * A question screen where the player builds a number on an on-screen keypad and submits it as
 * text. Each keypad child maps by position to a NumberPad.Operator; every press runs that
 * operator, shows the pad value and enables submit only when the value is non-empty. Submitting
 * sends the value through the protocol and leaves input enabled only if the answer may be revised,
 * and a failed send re-enables it. The reveal colors the value as right or wrong.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using CYTEVIO.Client.Shared;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
	public class NumericFragment : QuestionFragment
	{
		private readonly NumberPad _numberPad = new NumberPad();
		private TextView _value;
		private ViewGroup _numpad;
		private Button _submit;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_question_numeric, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_value = view.FindViewById<TextView>(Resource.Id.numeric_value);
			_numpad = view.FindViewById<ViewGroup>(Resource.Id.numpad);
			_submit = view.FindViewById<Button>(Resource.Id.numpad_submit);

			for (var i = 0; i < _numpad.ChildCount; i++)
			{
				// The child index is cast to the operator, so the button order in the layout must
				// match the enum order. opr is a per-iteration copy captured by the handler.
				var opr = (NumberPad.Operator)i;
				_numpad.GetChildAt(i).Click += (sender, args) =>
				{
					_numberPad.Execute(opr);
					_value.Text = _numberPad.Value;
					_submit.Enabled = _numberPad.Value.Length > 0;
				};
			}

			_submit.Click += async (sender, args) =>
			{
				try
				{
					VibrateHelper.Vibrate(0.02);
					EnableInput(Question.CanReviseAnswer);
					await GameActivity.Game.Protocol.BuzzWithText(_numberPad.Value);
				}
				catch (Exception ex)
				{
					EnableInput(true);
					ReportException(ex);
				}
			};

			base.OnViewCreated(view, savedInstanceState);
		}

		private void EnableInput(bool enable)
		{
			for (var i = 0; i < _numpad.ChildCount; i++)
			{
				_numpad.GetChildAt(i).Enabled = enable;
			}

			// Submit needs enabled input and a non-empty value, so an empty value keeps it off
			// even when enable is true.
			_submit.Enabled = enable && _numberPad.Value.Length > 0;
		}

		public override void ApplyQuestionToLoadedFragment()
		{
			if (_savedInstance == null || WaitingForEnable)
			{
				_numberPad.Reset();
				_value.Text = string.Empty;
				// The text color is reset from branding because a reveal sets it to the right or
				// wrong color.
				_value.SetTextColor(GameActivity.Game.Protocol.Branding.QuestionTextColor.ToAndroidColor());
				EnableInput(false);
			}
		}

		public override void EnableOnFirstTick()
		{
			EnableInput(true);
		}

		public override void EndQuestion()
		{
			EnableInput(false);
		}

		public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
		{
			EnableInput(false);
			_value.SetTextColor((answer.Correct ? ColorHelper.CorrectColor : ColorHelper.IncorrectColor).ToAndroidColor());

			if (answer.Correct)
			{
				CelebrateRightAnswer();
			}
		}
	}
}
