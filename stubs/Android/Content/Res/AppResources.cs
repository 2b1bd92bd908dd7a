// Part of the Android stand-in: the app's packaged resources, as Android's resource table would hold
// them. The host loads the app's assembly (its generated Resource class) and the folder that holds
// its Resources/ (layout, values, menu, anim, drawable) and Assets/.
using System;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
	public static partial class AppResources
	{
		/// <summary>The app's assembly and the folder with its Resources/ and Assets/ folders.</summary>
		public static void Load(Assembly app, string root) => throw new NotImplementedException();

		/// <summary>"layout", "id", "string", ... and the name of a resource id of the app or of Android.Resource.</summary>
		public static (string Type, string Name) NameOf(int id) => throw new NotImplementedException();

		/// <summary>The id of a resource by type and name (e.g. "id", "buttonLogin"); 0 when there is none.</summary>
		public static int IdOf(string type, string name) => throw new NotImplementedException();

		/// <summary>The XML of a layout, menu or anim resource.</summary>
		public static XDocument Xml(int id) => throw new NotImplementedException();

		/// <summary>A value from Resources/values: string, color (as ARGB), dimen (in px), string-array.</summary>
		public static string GetString(int id) => throw new NotImplementedException();
		public static int GetColor(int id) => throw new NotImplementedException();
		public static float GetDimension(int id) => throw new NotImplementedException();
		public static string[] GetStringArray(int id) => throw new NotImplementedException();

		/// <summary>Resolves a reference written in XML ("@string/x", "@color/x", "#ff0000", "@+id/x").</summary>
		public static string Resolve(string value) => throw new NotImplementedException();

		/// <summary>The full path of a file under the app's Assets/ folder.</summary>
		public static string AssetPath(string name) => throw new NotImplementedException();
	}
}
