// Stand-in for Android's compiled resource table: the app's Resource class (by reflection) joined to its Resources/ folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.StandIn
{
	static class ResourceTable
	{
		static readonly object gate = new object();
		static Dictionary<int, (string kind, string name)> byId;
		static Dictionary<(string, string), int> byName;
		static Dictionary<(string, string), string> values;
		static int nextId = 0x7f7f0000;

		static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
		{
			["Dimension"] = "dimen", ["Attribute"] = "attr", ["Boolean"] = "bool", ["Animation"] = "anim",
		};

		static void Load()
		{
			if (byId != null) return;
			byId = new Dictionary<int, (string, string)>();
			byName = new Dictionary<(string, string), int>();
			values = new Dictionary<(string, string), string>();
			var asm = Device.Current.AppAssembly;
			var attr = asm.GetCustomAttribute<ResourceDesignerAttribute>();
			var type = attr == null ? null : asm.GetType(attr.FullName);
			foreach (var nested in type?.GetNestedTypes() ?? Type.EmptyTypes)
			{
				var kind = kinds.TryGetValue(nested.Name, out var k) ? k : nested.Name.ToLowerInvariant();
				foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
				{
					var id = (int)f.GetValue(null);
					byId.TryAdd(id, (kind, f.Name));
					byName[(kind, f.Name)] = id;
				}
			}
			var dir = Path.Combine(Device.Current.AppDir, "Resources", "values");
			if (!Directory.Exists(dir)) return;
			foreach (var file in Directory.GetFiles(dir, "*.xml"))
				foreach (var e in XDocument.Load(file).Root.Elements())
				{
					var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
					var value = kind == "string-array" ? string.Join("\n", e.Elements().Select(i => i.Value)) : e.Value.Trim();
					values[(kind, ((string)e.Attribute("name")).Replace('.', '_'))] = value;
				}
		}

		public static (string kind, string name) Name(int id)
		{
			lock (gate)
			{
				Load();
				return byId.TryGetValue(id, out var n) ? n : throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			}
		}

		public static string NameOrNull(int id)
		{
			lock (gate)
			{
				Load();
				return byId.TryGetValue(id, out var n) ? n.name : null;
			}
		}

		public static int Id(string kind, string name)
		{
			lock (gate)
			{
				Load();
				if (byName.TryGetValue((kind, name), out var id)) return id;
				id = nextId++;
				byId[id] = (kind, name);
				byName[(kind, name)] = id;
				return id;
			}
		}

		public static string Value(string kind, int id)
		{
			var name = Name(id).name;
			lock (gate)
				return values.TryGetValue((kind, name), out var v) ? Resolve(Unescape(v)) : throw new Android.Content.Res.Resources.NotFoundException(kind + "/" + name);
		}

		public static string Resolve(string raw)
		{
			if (raw == null || !raw.StartsWith("@") || !raw.Contains('/')) return raw;
			var parts = raw.TrimStart('@', '+').Split('/');
			lock (gate)
			{
				Load();
				return values.TryGetValue((parts[0], parts[1]), out var v) ? Resolve(Unescape(v)) : raw;
			}
		}

		static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Trim('"');

		public static float Dimension(string v)
		{
			var unit = new string(v.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			var n = float.Parse(v.Substring(0, v.Length - unit.Length), CultureInfo.InvariantCulture);
			var m = Device.Current.Metrics;
			// Every unit besides px and sp is scaled by density, so pt, in and mm differ from
			// Android, which converts each of them by its own factor.
			return unit == "px" ? n : unit == "sp" ? n * m.ScaledDensity : n * m.Density;
		}

		public static int Color(string v)
		{
			var hex = v.TrimStart('#');
			if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
			var value = uint.Parse(hex, NumberStyles.HexNumber);
			return (int)(hex.Length == 6 ? 0xFF000000 | value : value);
		}

		public static string FilePath(int id)
		{
			var (kind, name) = Name(id);
			// The first folder whose name starts with the kind wins, whatever its qualifiers, and
			// drawables are sought in every folder; Android picks the qualifier that best matches
			// the device configuration.
			foreach (var dir in Directory.GetDirectories(Path.Combine(Device.Current.AppDir, "Resources"), kind == "drawable" ? "*" : kind + "*"))
			{
				var file = Directory.GetFiles(dir, name + ".*").FirstOrDefault();
				if (file != null) return file;
			}
			throw new Android.Content.Res.Resources.NotFoundException(kind + "/" + name);
		}
	}
}
