// Stand-in for Android.Runtime.TypeManager (Xamarin.Android): which C# type stands for a Java class.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
	public static partial class TypeManager
	{
		static readonly List<KeyValuePair<string, Converter<string, Type>>> packages = new List<KeyValuePair<string, Converter<string, Type>>> ();

		public static void RegisterPackages (string[] packages, Converter<string, Type>[] lookups)
		{
			lock (TypeManager.packages)
				for (int i = 0; i < packages.Length; i++)
					TypeManager.packages.Add (new KeyValuePair<string, Converter<string, Type>> (packages [i], lookups [i]));
		}

		/// <summary>The managed type name of a mapping "java/Class:Managed.Type, Assembly"; null when none.</summary>
		public static string LookupTypeMapping (string[] mappings, string javaType)
		{
			foreach (string mapping in mappings)
				if (mapping.StartsWith (javaType + ":", StringComparison.Ordinal))
					return mapping.Substring (javaType.Length + 1);
			return null;
		}

		/// <summary>The C# type a registered package gives for a Java class; null when none does.</summary>
		internal static Type TypeFor (string javaClass)
		{
			int slash = javaClass.LastIndexOf ('/');
			string package = slash < 0 ? "" : javaClass.Substring (0, slash);
			lock (packages)
				foreach (var p in packages)
					if (p.Key == package && p.Value (javaClass) is Type type)
						return type;
			return null;
		}
	}
}
