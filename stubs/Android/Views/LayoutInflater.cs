// Stand-in for Android.Views.LayoutInflater: builds views from the app's Resources/layout XML files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace ns = "http://schemas.android.com/apk/res/android";
		static Dictionary<string, Type> viewTypes;
		readonly Context context;

		internal LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var doc = XDocument.Load(ResourceTable.FilePath(resource));
			if (doc.Root.Name.LocalName == "merge")
			{
				foreach (var child in doc.Root.Elements()) Add(root, child);
				return root;
			}
			var view = Create(doc.Root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		void Add(ViewGroup parent, XElement e)
		{
			if (e.Name.LocalName == "include")
			{
				var layout = ((string)e.Attribute("layout")).Split('/')[1];
				var view = Inflate(ResourceTable.Id("layout", layout), parent, false);
				if (e.Attribute(ns + "id") is XAttribute id) view.ApplyAttribute("id", id.Value);
				parent.AddView(view);
			}
			else if (e.Name.LocalName != "requestFocus")
				parent.AddView(Create(e));
		}

		View Create(XElement e)
		{
			var type = ViewType(e.Name.LocalName);
			// Constructors get an empty attribute set and attributes are applied after
			// construction, unlike Android, which passes them to the constructor.
			var attrs = new AttributeSet();
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			var view = (View)(ctor != null ? ctor.Invoke(new object[] { context, attrs }) : Activator.CreateInstance(type, context));
			foreach (var a in e.Attributes().Where(a => a.Name.Namespace != XNamespace.Xmlns))
				view.ApplyAttribute(a.Name.LocalName, a.Value);
			if (view is ViewGroup group)
				foreach (var child in e.Elements()) Add(group, child);
			return view;
		}

		static Type ViewType(string tag)
		{
			lock (typeof(LayoutInflater))
			{
				if (viewTypes == null)
				{
					viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
					var self = typeof(View).Assembly;
					foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => a == self || a.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name)))
						foreach (var t in asm.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.FullName != null))
							viewTypes.TryAdd(t.FullName.Replace('+', '.'), t);
				}
				if (!tag.Contains('.'))
					foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
						if (viewTypes.TryGetValue(ns + tag, out var t)) return t;
				return viewTypes.TryGetValue(tag, out var type) ? type : throw new InvalidOperationException("Binary XML: error inflating class " + tag);
			}
		}

		sealed class AttributeSet : Java.Lang.Object, IAttributeSet { }
	}
}
