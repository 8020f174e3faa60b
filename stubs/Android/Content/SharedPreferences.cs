// Stand-in for Android.Content.ISharedPreferences: key/value files in Android's XML form under the device's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content
{
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		bool Commit();
	}

	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly string file;

		SharedPreferences(string file)
		{
			this.file = file;
			if (!File.Exists(file)) return;
			foreach (var e in XDocument.Load(file).Root.Elements())
			{
				var key = (string)e.Attribute("name");
				// Only boolean elements are parsed, and every other element is kept as its text,
				// so int, long, float and set entries read back as strings rather than as their
				// Android types.
				values[key] = e.Name == "boolean" ? bool.Parse((string)e.Attribute("value")) : e.Value;
			}
		}

		internal static SharedPreferences Open(string name)
		{
			var file = Path.Combine(Device.Current.DataDir, "shared_prefs", name + ".xml");
			lock (open)
			{
				if (!open.TryGetValue(file, out var p)) open[file] = p = new SharedPreferences(file);
				return p;
			}
		}

		public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) && v is string s ? s : defValue; }
		public bool GetBoolean(string key, bool defValue) { lock (values) return values.TryGetValue(key, out var v) && v is bool b ? b : defValue; }
		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Save(Dictionary<string, object> changes)
		{
			lock (values)
			{
				foreach (var kv in changes) values[kv.Key] = kv.Value;
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, new XElement("map", values.Select(kv => kv.Value is bool b
					? new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false"))
					: new XElement("string", new XAttribute("name", kv.Key), kv.Value))).ToString());
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			public Editor(SharedPreferences prefs) { this.prefs = prefs; }
			public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
			/// <summary>
			/// Always returns true, and a failed write throws from File.WriteAllText; Android's
			/// Commit returns false when the write fails.
			/// </summary>
			public bool Commit() { prefs.Save(changes); return true; }
		}
	}
}
