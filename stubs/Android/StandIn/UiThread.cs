// Stand-in for Android's main looper: one thread that runs posted work in time order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.StandIn
{
	public static class UiThread
	{
		static readonly object gate = new object();
		static readonly SortedDictionary<(long due, long seq), Action> queue = new SortedDictionary<(long, long), Action>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static long seq;
		static bool busy;
		static Thread thread;

		public static long Now => clock.ElapsedMilliseconds;
		public static bool IsCurrent => Thread.CurrentThread == thread;

		public static void Post(Action action, long delayMs = 0)
		{
			lock (gate)
			{
				if (thread == null)
				{
					thread = new Thread(Loop) { IsBackground = true, Name = "main" };
					thread.Start();
				}
				queue.Add((Now + Math.Max(0, delayMs), seq++), action);
				Monitor.PulseAll(gate);
			}
		}

		public static void Run(Action action)
		{
			if (IsCurrent) action();
			else Post(action);
		}

		public static bool Remove(Action action)
		{
			lock (gate)
			{
				foreach (var kv in queue)
					if (kv.Value == action) { queue.Remove(kv.Key); return true; }
				return false;
			}
		}

		public static T Invoke<T>(Func<T> func)
		{
			if (IsCurrent) return func();
			T result = default;
			Exception error = null;
			using var done = new ManualResetEventSlim();
			Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
			done.Wait();
			if (error != null) throw error;
			return result;
		}

		public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

		public static bool WaitIdle(int timeoutMs = 10000)
		{
			var end = Now + timeoutMs;
			lock (gate)
			{
				while (true)
				{
					bool due = queue.Count > 0 && queue.Keys.GetEnumerator() is var e && e.MoveNext() && e.Current.due <= Now;
					if (!busy && !due) return true;
					if (Now >= end) return false;
					Monitor.Wait(gate, 10);
				}
			}
		}

		static void Loop()
		{
			while (true)
			{
				Action action;
				lock (gate)
				{
					while (true)
					{
						if (queue.Count > 0)
						{
							var e = queue.GetEnumerator();
							e.MoveNext();
							var wait = e.Current.Key.due - Now;
							if (wait <= 0) { action = e.Current.Value; queue.Remove(e.Current.Key); break; }
							Monitor.Wait(gate, (int)Math.Min(wait, 1000));
						}
						else Monitor.Wait(gate);
					}
					busy = true;
				}
				// An exception from posted work is only logged and the loop goes on, unlike
				// Android, where an uncaught exception on the main thread ends the app's process.
				try { action(); }
				catch (Exception ex) { Device.Log("E/AndroidRuntime: " + ex); }
				lock (gate) { busy = false; Monitor.PulseAll(gate); }
			}
		}
	}
}
