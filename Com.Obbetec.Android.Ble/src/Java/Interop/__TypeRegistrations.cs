/*
 * Registers Java package mappings with the Android TypeManager, here with empty name and converter
 * arrays; Lookup maps a Java type name to a managed Type, or null when no mapping is found.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Interop;

namespace Java.Interop {
	internal class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			global::Android.Runtime.TypeManager.RegisterPackages (
					new string[]{
					},
					new global::System.Converter<string, global::System.Type> [] {
					});
		}

		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			string t = global::Android.Runtime.TypeManager.LookupTypeMapping (mappings, javaType);
			if (t == null)
				return null;
			return global::System.Type.GetType (t);
		}
	}
}
