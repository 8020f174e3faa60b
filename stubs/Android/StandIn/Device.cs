// Stand-in for the Android device itself: activity stack, windows, screen dump and the finger/keys the shell drives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using PaintFlags = Android.Graphics.PaintFlags;

namespace Android.StandIn
{
	public sealed class Device
	{
		static readonly XNamespace ns = "http://schemas.android.com/apk/res/android";
		readonly List<Activity> activities = new List<Activity>();
		readonly List<string> news = new List<string>();
		readonly Dictionary<string, string> overlays = new Dictionary<string, string>();
		readonly Type launcher;

		public Device(string dataDir, Assembly app, string appDir = null)
		{
			DataDir = Path.GetFullPath(dataDir);
			AppAssembly = app;
			AppDir = appDir ?? Path.GetDirectoryName(app.Location);
			Directory.CreateDirectory(Path.Combine(DataDir, "files"));
			// Points .NET's per-user data folder on Unix at DataDir/files, so files the app keeps
			// there land where Android would put its private files folder.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataDir, "files"));
			var manifest = XDocument.Load(Path.Combine(AppDir, "AndroidManifest.xml")).Root;
			PackageName = (string)manifest.Attribute("package");
			VersionName = (string)manifest.Attribute(ns + "versionName");
			VersionCode = (int?)manifest.Attribute(ns + "versionCode") ?? 1;
			var main = manifest.Descendants("activity").First(a => a.Descendants("action").Any(x => (string)x.Attribute(ns + "name") == Intent.ActionMain));
			launcher = app.GetTypes().First(t => string.Equals(t.FullName, (string)main.Attribute(ns + "name"), StringComparison.OrdinalIgnoreCase));
			Current = this;
			Application = new Application();
		}

		public static Device Current { get; private set; }
		public static event Action<bool> WifiChanged;

		public string DataDir { get; }
		public string AppDir { get; }
		public Assembly AppAssembly { get; }
		public string PackageName { get; }
		public string VersionName { get; }
		public int VersionCode { get; }
		public Application Application { get; }
		public bool Wifi { get; private set; } = true;
		public bool Landscape { get; private set; }
		public Activity TopActivity => UiThread.Invoke(() => activities.LastOrDefault());
		internal DisplayMetrics Metrics { get; } = new DisplayMetrics();
		internal View Focus { get; set; }
		internal PopupMenu Popup { get; set; }
		internal List<Dialog> Dialogs { get; } = new List<Dialog>();
		IEnumerable<Window> Windows => Dialogs.Select(d => d.Window);
		internal Window TopWindow => Dialogs.LastOrDefault()?.Window ?? activities.LastOrDefault()?.Window;

		public static void Log(string line) { if (Current is Device d) lock (d.news) d.news.Add("log: " + line); }
		public static void Toast(string text) { if (Current is Device d) lock (d.news) d.news.Add("toast: " + text); }

		public static void SetOverlay(string kind, string text)
		{
			if (Current is not Device d) return;
			lock (d.overlays)
			{
				if (text == null) d.overlays.Remove(kind);
				else d.overlays[kind] = text;
			}
		}

		public static string ResourcePath(int resId) => ResourceTable.FilePath(resId);

		public void Launch() => StartActivity(new Intent(Application, launcher));
		public bool WaitIdle(int timeoutMs = 10000) => UiThread.WaitIdle(timeoutMs);

		public void Stop() => UiThread.Invoke(() =>
		{
			foreach (var a in activities.AsEnumerable().Reverse().ToArray()) Finish(a);
			Popup = null;
			lock (overlays) overlays.Clear();
		});

		internal Java.Lang.Object GetSystemService(string name, Context context) => name switch
		{
			Context.InputMethodService => InputMethodManager.Shared,
			Context.WifiService => new Android.Net.Wifi.WifiManager(),
			_ => null,
		};

		internal void StartActivity(Intent intent)
		{
			// An intent with no component is only logged here; Android would resolve it to a
			// matching activity, such as a browser for a view intent with a link.
			if (intent.Component == null)
			{
				Log("I/ActivityTaskManager: START act=" + intent.Action + " dat=" + intent.Data);
				return;
			}
			UiThread.Run(() =>
			{
				var top = activities.LastOrDefault();
				var attr = intent.Component.GetCustomAttribute<ActivityAttribute>();
				// As on Android, a single-top activity already on top is not started again, but
				// this stub calls no OnNewIntent on it, so it never sees the new intent.
				if (attr?.LaunchMode == Content.PM.LaunchMode.SingleTop && top?.GetType() == intent.Component) return;
				var a = (Activity)Activator.CreateInstance(intent.Component, true);
				a.Intent = intent;
				if (top?.state == 4) top.PerformPause();
				activities.Add(a);
				a.PerformCreate(null);
				a.PerformStart();
				a.PerformResume();
				if (top?.state == 3) top.PerformStop();
			});
		}

		internal void Finish(Activity a) => UiThread.Run(() =>
		{
			if (a.IsFinishing || a.state < 0) return;
			a.IsFinishing = true;
			if (a.state == 4) a.PerformPause();
			var wasTop = activities.LastOrDefault() == a;
			activities.Remove(a);
			var next = activities.LastOrDefault();
			if (wasTop && next != null && next.state < 4)
			{
				if (next.state == 2) next.PerformStart();
				next.PerformResume();
			}
			if (a.state == 3) a.PerformStop();
			a.PerformDestroy();
			Dialogs.RemoveAll(d => d.Context == a);
		});

		public string Screen() => UiThread.Invoke(() =>
		{
			var sb = new StringBuilder();
			var top = activities.LastOrDefault();
			sb.AppendLine("== " + (top == null ? "(no activity)" : top.GetType().Name + (Landscape && !PortraitLocked(top) ? " (landscape)" : "")
				+ ((top.Window.Flags & WindowManagerFlags.KeepScreenOn) != 0 ? " keep-screen-on" : "")));
			if (top != null) Dump(top.Window.DecorView, 1, sb);
			foreach (var w in Windows.Where(w => w.DecorView.Visibility == ViewStates.Visible))
			{
				sb.AppendLine("-- dialog");
				Dump(w.DecorView, 1, sb);
			}
			if (Popup != null)
				sb.AppendLine("-- popup " + string.Join(", ", Popup.Items.Select((item, i) => i + " \"" + item.Title + '"')));
			lock (overlays)
				foreach (var kv in overlays) sb.AppendLine("-- " + kv.Key + " \"" + kv.Value + '"');
			lock (news)
			{
				foreach (var line in news) sb.AppendLine(line);
				news.Clear();
			}
			return sb.ToString();
		});

		static void Dump(View v, int depth, StringBuilder sb)
		{
			if (v.Visibility != ViewStates.Visible) return;
			var name = ResourceTable.NameOrNull(v.Id);
			var text = v.Describe();
			if (name != null || text != null)
			{
				sb.Append(' ', depth * 2).Append(name ?? "-").Append(' ').Append(v.GetType().Name);
				if (text != null) sb.Append(' ').Append(text);
				if (!v.Enabled) sb.Append(" disabled");
				if (v.Selected) sb.Append(" selected");
				if (v.Alpha == 0) sb.Append(" transparent");
				if (v is TextView { TextColorSet: true } t) sb.Append(" color ").Append(Hex(t.CurrentTextColor));
				if (v.Background is ColorDrawable c) sb.Append(" background ").Append(Hex(c.Color));
				if (v is TextView s && (s.PaintFlags & PaintFlags.StrikeThruText) != 0) sb.Append(" struck");
				if (v.Alpha > 0 && v.Alpha < 1) sb.Append(" alpha ").Append(v.Alpha.ToString("0.##", CultureInfo.InvariantCulture));
				sb.AppendLine();
				depth++;
			}
			if (v is ViewGroup g)
				for (var i = 0; i < g.ChildCount; i++) Dump(g.GetChildAt(i), depth, sb);
		}

		static string Hex(int argb) => (uint)argb >> 24 == 255 ? $"#{argb & 0xFFFFFF:X6}" : $"#{argb:X8}";

		static bool PortraitLocked(Activity a) =>
			a.RequestedOrientation == ScreenOrientation.Portrait || a.GetType().GetCustomAttribute<ActivityAttribute>()?.ScreenOrientation == ScreenOrientation.Portrait;

		static IEnumerable<View> All(View v)
		{
			yield return v;
			if (v is ViewGroup g)
				for (var i = 0; i < g.ChildCount; i++)
					foreach (var c in All(g.GetChildAt(i))) yield return c;
		}

		View Find(string target)
		{
			var text = target.Length > 1 && target.StartsWith("\"") && target.EndsWith("\"") ? target[1..^1] : null;
			var found = All(TopWindow.DecorView).Where(v => text != null ? v is TextView t && (t.Text == text || t is EditText && t.Hint == text) : ResourceTable.NameOrNull(v.Id) == target).ToList();
			return found.FirstOrDefault(v => v.IsShown) ?? found.FirstOrDefault() ?? throw new ArgumentException("no view " + target);
		}

		public string Tap(string target) => UiThread.Invoke(() =>
		{
			var v = Find(target);
			if (!v.IsShown) return "refused: " + target + " is not shown";
			if (!v.Enabled) return "refused: " + target + " is disabled";
			if (!v.Window.Touchable) return "refused: the window takes no touches";
			if (v is EditText) Focus = v;
			// Touch is tried on the tapped view first and then on each parent in turn, with down
			// and up sent as separate calls; Android dispatches a touch from the window down to
			// the touched view.
			for (var h = v; h != null; h = h.Parent as View)
			{
				var down = h.DispatchTouch(new MotionEvent(MotionEventActions.Down));
				var up = h.DispatchTouch(new MotionEvent(MotionEventActions.Up));
				if (down || up) return "ok";
				if (h.Parent is ListView list) { list.PerformItemClick(list.IndexOfChild(h)); return "ok"; }
				if (h.PerformClick()) return "ok";
			}
			return "ok (nothing happened)";
		});

		public string Type(string id, string text) => UiThread.Invoke(() =>
		{
			if (Find(id) is not EditText e) return "refused: " + id + " is no text field";
			Focus = e;
			e.Text = text;
			return "ok";
		});

		public string Ime(string id, string action) => UiThread.Invoke(() =>
		{
			((TextView)Find(id)).OnEditorAction(action == "next" ? ImeAction.Next : ImeAction.Done);
			return "ok";
		});

		public string Key(string name) => UiThread.Invoke(() =>
		{
			var code = Enum.Parse<Keycode>(name, true);
			// Into a focused field, Enter, Del and Space act as on Android, and any other key
			// appends its code minus Num0's code, which is the right digit for Num0 to Num9 (Num7
			// gives "7"); Android would insert each key's own character.
			if (Focus is EditText e && e.IsShown && e.Enabled && e.Window == TopWindow)
			{
				if (code == Keycode.Enter) e.OnEditorAction(e.ImeOptions == ImeAction.Next ? ImeAction.Next : ImeAction.Done);
				else if (code == Keycode.Del) e.Text = e.Text.Length > 0 ? e.Text[..^1] : "";
				else e.Text += code == Keycode.Space ? " " : ((int)code - (int)Keycode.Num0).ToString();
				return "ok";
			}
			var top = activities.Last();
			top.OnKeyDown(code, new KeyEvent(KeyEventActions.Down, code));
			top.OnKeyUp(code, new KeyEvent(KeyEventActions.Up, code));
			return "ok";
		});

		public string Back() => UiThread.Invoke(() =>
		{
			if (Popup != null) { Popup.Dismiss(); return "ok"; }
			if (Dialogs.LastOrDefault() is Dialog dialog)
			{
				if (!dialog.Cancelable) return "refused: the dialog is not cancelable";
				dialog.Cancel();
				return "ok";
			}
			activities.Last().OnBackPressed();
			return "ok";
		});

		// A window of another app over the top activity (a system dialog), then closed: pauses and resumes it, without stopping it.
		public void PauseAndResume() => UiThread.Invoke(() =>
		{
			var a = activities.Last();
			a.PerformPause();
			a.PerformResume();
		});

		/// <summary>
		/// Only the top activity is destroyed and recreated; unlike Android, activities beneath it
		/// keep their instances and are never recreated when they return to the top.
		/// </summary>
		public string Rotate() => UiThread.Invoke(() =>
		{
			var a = activities.Last();
			if (PortraitLocked(a)) return "ok";
			var saved = new Bundle();
			a.PerformPause();
			a.PerformSave(saved);
			a.PerformStop();
			a.PerformDestroy();
			Dialogs.RemoveAll(d => d.Context == a);
			Landscape = !Landscape;
			var b = (Activity)Activator.CreateInstance(a.GetType(), true);
			b.Intent = a.Intent;
			activities[activities.Count - 1] = b;
			b.PerformCreate(saved);
			b.PerformStart();
			b.PerformResume();
			return "ok";
		});

		public string Menu(string id) => UiThread.Invoke(() =>
		{
			var nav = All(activities.Last().Window.DecorView).OfType<NavigationView>().FirstOrDefault();
			if (nav == null) return "refused: no drawer menu";
			return nav.Select(ResourceTable.Id("id", id)) ? "ok" : "refused: no menu item " + id;
		});

		public string ChoosePopup(int n) => UiThread.Invoke(() =>
		{
			if (Popup == null || n < 0 || n >= Popup.Items.Count) return "refused: no popup item " + n;
			Popup.Choose(n);
			return "ok";
		});

		public string Item(string id, int n) => UiThread.Invoke(() =>
			Find(id) is ListView list && list.IsShown && list.PerformItemClick(n) ? "ok" : "refused: no row " + n + " in " + id);

		public string Dialog(string which) => UiThread.Invoke(() =>
		{
			if (Dialogs.Count == 0) return "refused: no dialog";
			return Tap(which == "positive" ? "button1" : which == "negative" ? "button2" : "button3");
		});

		public void SetWifi(bool on)
		{
			Wifi = on;
			Log("I/WifiService: wifi " + (on ? "on" : "off"));
			WifiChanged?.Invoke(on);
		}

		public void SetPref(string file, string key, string value) => SharedPreferences.Open(file).Edit().PutString(key, value).Commit();
	}
}
