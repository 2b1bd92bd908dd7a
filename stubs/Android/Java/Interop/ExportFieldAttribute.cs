// Stand-in for Java.Interop.ExportFieldAttribute (Xamarin.Android): marks a method whose result
// Java sees as a static field (e.g. a Parcelable's CREATOR).
using System;

namespace Java.Interop
{
	[AttributeUsage (AttributeTargets.Method, AllowMultiple = false)]
	public sealed partial class ExportFieldAttribute : Attribute
	{
		public ExportFieldAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
