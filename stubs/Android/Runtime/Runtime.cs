// Stand-in for Android.Runtime: the attributes Xamarin.Android's generated code and bindings carry.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}
