// Stand-in for a person's finger on the device: reads device commands (screen, tap, type, ...) and answers each on the writer.
using System;
using System.IO;
using System.Threading;

namespace Android.StandIn
{
	public static class Shell
	{
		public static void Run(TextReader input, TextWriter output)
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				var hash = line.IndexOf('#');
				line = (hash >= 0 ? line[..hash] : line).Trim();
				if (line.Length == 0) continue;
				if (line == "quit")
				{
					Device.Current.Stop();
					break;
				}
				output.Write(Execute(line));
				output.Flush();
			}
		}

		public static string Execute(string line)
		{
			var d = Device.Current;
			var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument");
			string Rest(int i) => line.Split(' ', i + 1, StringSplitOptions.RemoveEmptyEntries)[i];
			string result;
			try
			{
				d.WaitIdle();
				switch (parts[0])
				{
					case "screen": return d.Screen();
					case "tap": result = d.Tap(Rest(1)); break;
					case "type": var target = Rest(1).StartsWith('"') ? Rest(1)[..(Rest(1).IndexOf('"', 1) + 1)] : Arg(1); result = d.Type(target, Rest(1)[target.Length..].Trim()); break;
					case "ime": result = d.Ime(Arg(1), Arg(2)); break;
					case "key": result = d.Key(Arg(1)); break;
					case "back": result = d.Back(); break;
					case "rotate": result = d.Rotate(); break;
					case "menu": result = d.Menu(Arg(1)); break;
					case "popup": result = d.ChoosePopup(int.Parse(Arg(1))); break;
					case "item": result = d.Item(Arg(1), int.Parse(Arg(2))); break;
					case "dialog": result = d.Dialog(Arg(1)); break;
					case "wifi": d.SetWifi(Arg(1) == "on"); result = "ok"; break;
					case "pref": var kv = Rest(2).Split(' ', 2); d.SetPref(Arg(1), kv[0], kv.Length > 1 ? kv[1] : ""); result = "ok"; break;
					case "wait": Thread.Sleep(int.Parse(Arg(1))); result = "ok"; break;
					default: result = "unknown command " + parts[0]; break;
				}
				d.WaitIdle();
			}
			catch (Exception e)
			{
				result = "error: " + e.Message;
			}
			return "> " + line + "\n" + result + "\n";
		}
	}
}
