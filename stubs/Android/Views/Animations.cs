// Stand-in for Android.Views.Animations (view animations, interpolators) and Android.Views.ViewPropertyAnimator: end values after delay+duration on the UI thread.
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.StandIn;
using Android.Views.Animations;

namespace Android.Views
{
	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view;
		readonly List<(Action<View, float> set, float value)> targets = new List<(Action<View, float>, float)>();
		readonly List<Action> pending = new List<Action>();
		Java.Lang.IRunnable endAction;
		long duration = 300;
		long delay;
		bool scheduled;

		internal ViewPropertyAnimator(View view) { this.view = view; }

		ViewPropertyAnimator Target(Action<View, float> set, float value)
		{
			targets.Add((set, value));
			if (!scheduled)
			{
				scheduled = true;
				UiThread.Post(Start);
			}
			return this;
		}

		public ViewPropertyAnimator Alpha(float value) => Target((v, x) => v.Alpha = x, value);
		public ViewPropertyAnimator ScaleX(float value) => Target((v, x) => v.ScaleX = x, value);
		public ViewPropertyAnimator ScaleY(float value) => Target((v, x) => v.ScaleY = x, value);
		public ViewPropertyAnimator RotationY(float value) => Target((v, x) => v.RotationY = x, value);
		public ViewPropertyAnimator SetDuration(long value) { duration = value; return this; }
		public ViewPropertyAnimator SetStartDelay(long value) { delay = value; return this; }
		/// <summary>
		/// The interpolator is ignored here, unlike Android, which shapes the animation's progress
		/// with it; only the end values are ever set.
		/// </summary>
		public ViewPropertyAnimator SetInterpolator(ITimeInterpolator value) => this;
		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { endAction = runnable; return this; }

		public void Start()
		{
			if (!scheduled) return;
			scheduled = false;
			var run = targets.ToArray();
			var end = endAction;
			targets.Clear();
			endAction = null;
			Action finish = null;
			finish = () =>
			{
				pending.Remove(finish);
				foreach (var (set, value) in run) set(view, value);
				end?.Run();
			};
			pending.Add(finish);
			UiThread.Post(finish, delay + duration);
		}

		public void Cancel()
		{
			foreach (var p in pending) UiThread.Remove(p);
			pending.Clear();
			targets.Clear();
			endAction = null;
		}
	}
}

namespace Android.Views.Animations
{
	public interface IInterpolator : ITimeInterpolator { }

	public class BaseInterpolator : Java.Lang.Object, IInterpolator { }

	public class LinearInterpolator : BaseInterpolator { }
	public class AccelerateDecelerateInterpolator : BaseInterpolator { }

	public class OvershootInterpolator : BaseInterpolator
	{
		public OvershootInterpolator(float tension) { }
	}

	public class AnticipateInterpolator : BaseInterpolator
	{
		public AnticipateInterpolator(float tension) { }
	}

	public enum RepeatMode { Restart = 1, Reverse = 2 }

	public enum Dimension { Absolute = 0, RelativeToSelf = 1, RelativeToParent = 2 }

	public class Animation : Java.Lang.Object
	{
		Action end;

		public long Duration { get; set; }
		public IInterpolator Interpolator { get; set; }
		public int RepeatCount { get; set; }
		public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
		public bool FillAfter { get; set; }
		internal virtual long Total => RepeatCount < 0 ? -1 : Duration * (RepeatCount + 1);

		public event EventHandler<AnimationStartEventArgs> AnimationStart;
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		internal void Run(View view)
		{
			Cancel();
			UiThread.Post(() =>
			{
				if (view.Animation != this) return;
				AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
				if (Total < 0) return;
				end = () =>
				{
					end = null;
					if (view.Animation == this && !FillAfter) view.ClearAnimation();
					AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
				};
				UiThread.Post(end, Total);
			});
		}

		internal void Cancel()
		{
			if (end != null) UiThread.Remove(end);
			end = null;
		}

		public class AnimationStartEventArgs : EventArgs
		{
			public AnimationStartEventArgs(Animation animation) { Animation = animation; }
			public Animation Animation { get; }
		}

		public class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation) { Animation = animation; }
			public Animation Animation { get; }
		}
	}

	public class TranslateAnimation : Animation
	{
		/// <summary>
		/// The deltas are ignored and nothing is drawn shifted, unlike Android, which draws the
		/// view moved while the animation runs.
		/// </summary>
		public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
	}

	public class AlphaAnimation : Animation
	{
		public AlphaAnimation(float fromAlpha, float toAlpha) { }
	}

	public class ScaleAnimation : Animation
	{
		public ScaleAnimation(float fromX, float toX, float fromY, float toY, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
	}

	public class RotateAnimation : Animation
	{
		public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
	}

	public class AnimationSet : Animation
	{
		readonly List<Animation> children = new List<Animation>();
		public AnimationSet(bool shareInterpolator) { }
		public void AddAnimation(Animation a) => children.Add(a);

		internal override long Total
		{
			get
			{
				long total = 0;
				foreach (var c in children)
				{
					if (c.Total < 0) return -1;
					total = Math.Max(total, c.Total);
				}
				return total;
			}
		}
	}
}
