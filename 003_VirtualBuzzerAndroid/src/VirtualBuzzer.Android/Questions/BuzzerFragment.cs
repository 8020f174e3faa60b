/*
 * Shows a single buzzer for fastest-finger questions. A touch, or Space/Enter, sends a KeyA buzz
 * through the game protocol. Lockout results turn into one of three buzzer looks held in
 * BuzzerState, which is also written to the saved bundle. Right and wrong answer events from the
 * protocol are subscribed when the view is made and removed when it is destroyed, and each one
 * stops the pulse animation. A new question hides and disables the buzzer until EnableOnFirstTick
 * enables it and slides it in.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Com.Airbnb.Lottie;
using static CYTEVIO.Client.Shared.KeypadProtocol;
using System;
using VirtualBuzzer.Android.Extensions;
using VirtualBuzzer.Android.Questions;
using Logger = VirtualBuzzer.Android.Helper.Logger;
using CYTEVIO.DataTypes;
using CYTEVIO.Client.Shared.Helpers;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
	public class BuzzerFragment : FastestFingerFragment
	{
		private enum BuzzerState
		{
			Default,
			Green,
			Grey
		}

		protected ImageView _buzzerImage;
		protected View _buzzerView;
		private LottieAnimationView _animationView;
		/// <summary>
		/// Current look, kept so it can be written to the bundle and restored after recreation.
		/// </summary>
		private BuzzerState _buzzerState = BuzzerState.Default;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.layout_buzzer, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			if (savedInstanceState != null)
			{
				_savedInstance = savedInstanceState;
			}

			GameActivity.Game.Protocol.OnRightAnswer += Protocol_OnAnswer;
			GameActivity.Game.Protocol.OnWrongAnswer += Protocol_OnAnswer;

			_buzzerImage = View.FindViewById<ImageView>(Resource.Id.buzzer_image);
			_buzzerView = View.FindViewById<View>(Resource.Id.buzzer_image_container);
			_animationView = View.FindViewById<LottieAnimationView>(Resource.Id.animation_view);

			// The pulse starts hidden and loops forever at 1.5x size; only the Green state shows
			// and plays it.
			_animationView.SetAnimation(Resource.Raw.pulse_animation);

			_animationView.Visibility = ViewStates.Invisible;

			_animationView.RepeatCount = LottieDrawable.Infinite;
			_animationView.ScaleX = 1.5f;
			_animationView.ScaleY = 1.5f;

			// The image does not save its own view state; its drawable comes back through the
			// buzzerstate value instead.
			_buzzerImage.SaveEnabled = false;
			// Up shows ic_btn_buzzer3 and every other action (Down, Move, Cancel) shows
			// ic_btn_buzzer4, but only Down buzzes, so a drag does not buzz again. Touches are
			// ignored while locked.
			_buzzerImage.Touch += (sender, args) =>
			{
				if (_isLocked)
				{
					return;
				}

				try
				{
					_buzzerImage.SetImageResource(args.Event.Action == MotionEventActions.Up
						? Resource.Drawable.ic_btn_buzzer3
						: Resource.Drawable.ic_btn_buzzer4);
					if (args.Event.Action == MotionEventActions.Down)
					{
						Buzz();
					}
				}
				catch (Exception e)
				{
					ReportException(e);
				}
			};

			if (_savedInstance != null)
			{
				// The buzzerstate value is read only when the bundle carries the marker key named
				// after this type; the int is cast straight back to BuzzerState.
				if (_savedInstance.ContainsKey(GetType().Name))
				{
					_buzzerState = (BuzzerState) _savedInstance.GetInt("buzzerstate");

					SetBuzzerState(_buzzerState);
				}
			}

			base.OnViewCreated(view, savedInstanceState);
		}

		/// <summary>
		/// async void, so failures from the vibration, the shader pause or the protocol call are
		/// caught and logged here; no caller ever sees them.
		/// </summary>
		private async void Buzz()
		{
			try
			{
				VibrateHelper.Vibrate(0.15);
				if (Question.HasPictures)
				{
					PauseShader(true);
				}
				await GameActivity.Game.Protocol.Buzz(KeypadKey.KeyA);
			}
			catch (Exception e)
			{
				Logger.LogException(e);
			}
		}

		/// <summary>
		/// Keyboard counterpart of the touch handler: Space or Enter shows the pressed image and
		/// buzzes, and OnKeyUp restores the released image.
		/// </summary>
		public override void OnKeyDown(Keycode keyCode)
		{
			if (!_isLocked)
			{
				if (keyCode == Keycode.Space || keyCode == Keycode.Enter)
				{
					_buzzerImage.SetImageResource(Resource.Drawable.ic_btn_buzzer4);
					Buzz();
				}
			}
		}

		public override void OnKeyUp(Keycode keyCode)
		{
			if (!_isLocked)
			{
				if (keyCode == Keycode.Space || keyCode == Keycode.Enter)
				{
					_buzzerImage.SetImageResource(Resource.Drawable.ic_btn_buzzer3);
				}
			}
		}

		/// <summary>
		/// Right and wrong answers both only stop the pulse; the work goes through Runner with the
		/// Activity so it runs on the UI thread.
		/// </summary>
		private void Protocol_OnAnswer()
		{
			Runner.RunWithLogOnUIThread(Activity, () => {StopPulsing(); });
		}

		private void SetBuzzerState(BuzzerState state)
		{
			_buzzerState = state;

			switch (state)
			{
				default:
					break;
				case (BuzzerState.Default):
					_buzzerImage.SetImageResource(Resource.Drawable.ic_btn_buzzer3);
					StopPulsing();
					break;
				case (BuzzerState.Green):
					_buzzerImage.SetImageResource(Resource.Drawable.ic_btn_buzzer5);

					// A repeated Green does not restart a pulse that is already playing.
					if (_animationView.Visibility != ViewStates.Visible)
					{
						_animationView.Visibility = ViewStates.Visible;
						_animationView.PlayAnimation();
					}
					break;
				case (BuzzerState.Grey):
					_buzzerImage.SetImageResource(Resource.Drawable.ic_btn_buzzer);
					StopPulsing();
					break;
			}
		}

		private void StopPulsing()
		{
			_animationView.Visibility = ViewStates.Invisible;
			_animationView.PauseAnimation();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutInt("buzzerstate", (int)_buzzerState);

			base.OnSaveInstanceState(outState);
		}

		public override void OnDestroyView()
		{
			// Mirrors the subscriptions in OnViewCreated; without this, each recreated view would
			// add another handler to the shared protocol.
			GameActivity.Game.Protocol.OnRightAnswer -= Protocol_OnAnswer;
			GameActivity.Game.Protocol.OnWrongAnswer -= Protocol_OnAnswer;

			base.OnDestroyView();
		}

		public override void ApplyQuestionToLoadedFragment()
		{
			// Resets only for a fresh question or while the first tick is still pending, so a
			// restored, already enabled buzzer keeps its state.
			if (_savedInstance == null || WaitingForEnable)
			{
				_isLocked = false;
				_isWinner = false;
				_lockoutState = LockoutState.Default;

				SetBuzzerState(BuzzerState.Default);

				_buzzerImage.Enabled = false;
				_buzzerImage.Visibility = ViewStates.Gone;
			}
		}

		public override void EnableOnFirstTick()
		{
			_buzzerImage.Enabled = true;

			AnimateIn(delayMs: 0);
		}

		public override void EndQuestion()
		{
			// Greys and locks the buzzer, so both touch and key input are ignored from here on.
			SetBuzzerState(BuzzerState.Grey);
			_isLocked = true;
			_buzzerImage.Enabled = false;
		}

		public override void RevealAnswerToLoadedFragment(CorrectAnswer answer)
		{
			
		}

		public override void AnimateIn(int delayMs)
		{
			AnimatorHelper.SlideIn(_buzzerImage, 500, delayMs: delayMs);
		}

		/// <summary>
		/// Default maps to Default, Winner to the pulsing Green, and Disabled to Grey.
		/// </summary>
		protected override void SetLockoutState(LockoutState state)
		{
			switch (state)
			{
				default:
					break;
				case (LockoutState.Default):
					SetBuzzerState(BuzzerState.Default);
					break;
				case (LockoutState.Winner):
					SetBuzzerState(BuzzerState.Green);
					break;
				case (LockoutState.Disabled):
					SetBuzzerState(BuzzerState.Grey);
					break;
			}
		}
	}
}
