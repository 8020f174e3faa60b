// Stand-in for Android.Animation (Animator, ObjectAnimator, AnimatorSet): properties reach their end values after delay+duration on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Android.Views;

namespace Android.Animation
{
	public interface ITimeInterpolator : Android.Runtime.IJavaObject { }

	public enum ValueAnimatorRepeatMode { Restart = 1, Reverse = 2 }

	public abstract class Animator : Java.Lang.Object
	{
		Action end;

		public long StartDelay { get; set; }
		public long Duration { get; private set; } = 300;

		public virtual Animator SetDuration(long duration) { Duration = duration; return this; }
		/// <summary>
		/// Ignored, unlike Android, which applies the interpolator to the animation's progress.
		/// </summary>
		public void SetInterpolator(ITimeInterpolator value) { }
		internal virtual bool Endless => false;

		public virtual void Start()
		{
			Cancel();
			if (Endless) return;
			end = () =>
			{
				end = null;
				Finish();
			};
			UiThread.Post(end, StartDelay + Duration);
		}

		public virtual void Cancel()
		{
			if (end == null) return;
			UiThread.Remove(end);
			end = null;
		}

		internal virtual void Finish() { }

		public interface IAnimatorListener : Android.Runtime.IJavaObject
		{
			void OnAnimationCancel(Animator animation);
			void OnAnimationEnd(Animator animation);
			void OnAnimationRepeat(Animator animation);
			void OnAnimationStart(Animator animation);
		}
	}

	public class ValueAnimator : Animator
	{
		public int RepeatCount { get; set; }
		public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;
		internal override bool Endless => RepeatCount < 0;
	}

	public sealed class PropertyValuesHolder : Java.Lang.Object
	{
		PropertyValuesHolder(string name, float[] values) { Name = name; Values = values; }
		internal string Name { get; }
		internal float[] Values { get; }
		public static PropertyValuesHolder OfFloat(string propertyName, params float[] values) => new PropertyValuesHolder(propertyName, values);
	}

	public class ObjectAnimator : ValueAnimator
	{
		Java.Lang.Object target;
		PropertyValuesHolder[] holders;

		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) =>
			OfPropertyValuesHolder(target, PropertyValuesHolder.OfFloat(propertyName, values));

		public static ObjectAnimator OfPropertyValuesHolder(Java.Lang.Object target, params PropertyValuesHolder[] values) =>
			new ObjectAnimator { target = target, holders = values };

		public override Animator SetDuration(long duration) { base.SetDuration(duration); return this; }

		internal override void Finish()
		{
			// Only a View target and the names below are set; Android calls the named property's
			// setter on any target object.
			if (target is not View view) return;
			foreach (var h in holders)
			{
				var back = RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount % 2 == 1;
				var v = back ? h.Values[0] : h.Values[^1];
				switch (h.Name)
				{
					case "alpha": view.Alpha = v; break;
					case "scaleX": view.ScaleX = v; break;
					case "scaleY": view.ScaleY = v; break;
					case "x": case "translationX": view.TranslationX = v; break;
				}
			}
		}
	}

	public sealed class AnimatorSet : Animator
	{
		Animator[] items = Array.Empty<Animator>();
		public void PlayTogether(params Animator[] items) => this.items = items;

		public override void Start()
		{
			foreach (var a in items) a.Start();
		}

		public override void Cancel()
		{
			foreach (var a in items) a.Cancel();
		}
	}
}

namespace AndroidX.Interpolator.View.Animation
{
	public class FastOutSlowInInterpolator : Android.Views.Animations.BaseInterpolator { }
}
