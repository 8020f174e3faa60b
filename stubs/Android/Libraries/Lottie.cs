// Stand-in for Airbnb's Lottie (LottieAnimationView, LottieDrawable): an animation's listeners hear its start and, unless it repeats forever, its end after the duration its raw JSON gives.
using System.IO;
using System.Text.Json;
using Android.Animation;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Com.Airbnb.Lottie
{
	public static class LottieDrawable
	{
		public const int Infinite = -1;
	}

	public class LottieAnimationView : ImageView
	{
		readonly System.Collections.Generic.List<Animator.IAnimatorListener> listeners = new();
		string name;
		long durationMs;
		int run;
		bool playing;

		public LottieAnimationView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int RepeatCount { get; set; }

		public void SetAnimation(int rawRes)
		{
			name = Context.Resources.GetResourceEntryName(rawRes);
			using var json = JsonDocument.Parse(File.ReadAllText(Device.ResourcePath(rawRes)));
			var root = json.RootElement;
			var ip = root.TryGetProperty("ip", out var v) ? v.GetDouble() : 0;
			durationMs = (long)((root.GetProperty("op").GetDouble() - ip) * 1000 / root.GetProperty("fr").GetDouble());
		}

		public void AddAnimatorListener(Animator.IAnimatorListener listener) => listeners.Add(listener);

		public void PlayAnimation()
		{
			var id = ++run;
			playing = true;
			// Listeners get null for the animator; Lottie passes its own animator.
			foreach (var l in listeners.ToArray()) l.OnAnimationStart(null);
			if (RepeatCount == LottieDrawable.Infinite) return;
			UiThread.Post(() =>
			{
				if (id != run) return;
				playing = false;
				foreach (var l in listeners.ToArray()) l.OnAnimationEnd(null);
			}, durationMs * (RepeatCount + 1));
		}

		public void PauseAnimation()
		{
			run++;
			playing = false;
		}

		public override string Describe() => $"animation {name}{(playing ? " playing" : "")}";
	}
}
