/*
 * Base for question screens that react to lockout events from the protocol. While its view exists
 * it is subscribed to those events. On the UI thread it records the lock, winner and lockout
 * state, then has the subclass redraw through SetLockoutState.
 */
using Android.OS;
using Android.Views;
using VirtualBuzzer.Android.Helper;

namespace VirtualBuzzer.Android.Questions
{
	public abstract class FastestFingerFragment : QuestionFragment
	{
		protected enum LockoutState
		{
			Default,
			Winner,
			Disabled
		}

		protected bool _isLocked;
		protected bool _isWinner;
		protected LockoutState _lockoutState = LockoutState.Default;

		protected abstract void SetLockoutState(LockoutState state);

		protected void PauseShader()
		{
			PauseShader(true);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			// Subscribed here and removed in OnDestroyView, so the protocol holds no handler for a
			// fragment whose view is gone.
			GameActivity.Game.Protocol.OnLockout += Protocol_OnLockout;
			GameActivity.Game.Protocol.OnResumeLockout += Protocol_OnResumeLockout;

			base.OnViewCreated(view, savedInstanceState);
		}

		public override void OnDestroyView()
		{
			GameActivity.Game.Protocol.OnLockout -= Protocol_OnLockout;
			GameActivity.Game.Protocol.OnResumeLockout -= Protocol_OnResumeLockout;

			base.OnDestroyView();
		}

		private void Protocol_OnLockout(bool isWinner)
		{
			Runner.RunWithLogOnUIThread(Activity, () =>
			{
				_isLocked = true;
				_isWinner = isWinner;
				_lockoutState = isWinner ? LockoutState.Winner : LockoutState.Disabled;
				SetLockoutState(_lockoutState);
			});
		}

		private void Protocol_OnResumeLockout(bool release)
		{
			// A resume event with release false leaves the current lockout in place.
			if (!release)
			{
				return;
			}

			Runner.RunWithLogOnUIThread(Activity, () =>
			{
				_isLocked = false;
				_isWinner = false;
				_lockoutState = LockoutState.Default;
				SetLockoutState(_lockoutState);
			});
		}
	}
}
