// Stand-in for the Java.Lang reflection types (Class, Field, Method, Boolean, Math) that the app names; no JVM behind them.
using System;

namespace Java.Lang
{
	public partial class Object
	{
		public Class Class => new Class();
		public static implicit operator Object(bool value) => new Boolean();
	}

	public sealed class Boolean : Object
	{
		public static Class Type { get; } = new Class();
	}

	public sealed class Math : Object { }

	public sealed class Class : Object
	{
		public Reflect.Field[] GetDeclaredFields() => Array.Empty<Reflect.Field>();
		public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => throw new NotSupportedException(name);
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Object
	{
		public string Name => null;
		public bool Accessible { get; set; }
		public Object Get(Object obj) => null;
	}

	public sealed class Method : Object
	{
		public bool Accessible { get; set; }
		public Object Invoke(Object obj, params Object[] args) => null;
	}
}
