// Part of the Android stand-in: the app's packaged resources, as Android's resource table would hold
// them. The host loads the app's assembly (its generated Resource class) and the folder that holds
// its Resources/ (layout, values, menu, anim, drawable) and Assets/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.Content.Res
{
	public static partial class AppResources
	{
		// Resource class nested type -> the type's name in XML references and folders.
		static readonly Dictionary<string, string> kinds = new Dictionary<string, string> {
			{ "Id", "id" }, { "Layout", "layout" }, { "Drawable", "drawable" }, { "Color", "color" }, { "String", "string" },
			{ "Dimension", "dimen" }, { "Array", "array" }, { "Menu", "menu" }, { "Animation", "anim" }, { "Attribute", "attr" },
		};
		static readonly Dictionary<int, (string Type, string Name)> names = new Dictionary<int, (string, string)> ();
		static readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int> ();
		static readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string> ();
		static readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]> ();
		static string folder;

		/// <summary>The app's assembly and the folder with its Resources/ and Assets/ folders.</summary>
		public static void Load(Assembly app, string root)
		{
			names.Clear (); ids.Clear (); values.Clear (); arrays.Clear ();
			folder = root;
			Type resource = app.GetTypes ().Where (t => t.Name == "Resource" && t.DeclaringType == null)
				.OrderBy (t => t.Namespace == app.GetName ().Name ? 0 : 1).FirstOrDefault ();
			if (resource != null)
				Add (resource, "");
			Add (typeof(Android.Resource), "android:");
			string valuesDir = Path.Combine (root, "Resources", "values");
			if (Directory.Exists (valuesDir))
				foreach (string file in Directory.GetFiles (valuesDir, "*.xml").OrderBy (f => f, StringComparer.Ordinal))
					ReadValues (XDocument.Load (file));
		}

		static void Add(Type resource, string prefix)
		{
			foreach (Type nested in resource.GetNestedTypes ()) {
				if (!kinds.TryGetValue (nested.Name, out string kind))
					continue;
				foreach (FieldInfo field in nested.GetFields (BindingFlags.Public | BindingFlags.Static)) {
					if (field.FieldType != typeof(int))
						continue;
					string name = prefix + (prefix == "" ? field.Name : XmlName (field.Name));
					int id = (int)field.GetValue (null);
					names [id] = (kind, name);
					ids [(kind, name)] = id;
				}
			}
		}

		// Android.Resource's C# names are Xamarin's spelling of Android's: SimpleListItem2 is
		// simple_list_item_2, Text1 is text1, IcDialogAlert is ic_dialog_alert, SimpleSpinnerDropDownItem is
		// simple_spinner_dropdown_item.
		static string XmlName(string name)
		{
			var words = new List<string> ();
			var word = new StringBuilder ();
			foreach (char c in name) {
				if (word.Length > 0 && (char.IsUpper (c) || (char.IsDigit (c) && !char.IsDigit (word [word.Length - 1])))) {
					words.Add (word.ToString ());
					word.Clear ();
				}
				word.Append (char.ToLowerInvariant (c));
			}
			words.Add (word.ToString ());
			if (words.Count == 2 && char.IsDigit (words [1] [0]))
				return words [0] + words [1];
			return string.Join ("_", words).Replace ("drop_down", "dropdown");
		}

		static void ReadValues(XDocument doc)
		{
			foreach (XElement e in doc.Root.Elements ()) {
				string name = (string)e.Attribute ("name");
				switch (e.Name.LocalName) {
				case "string":
				case "color":
				case "dimen":
					values [(e.Name.LocalName, name)] = e.Value.Trim ();
					break;
				case "string-array":
				case "integer-array":
				case "array":
					arrays [name] = e.Elements ("item").Select (i => i.Value.Trim ()).ToArray ();
					break;
				case "item":
					if ((string)e.Attribute ("type") is string type && type != "id")
						values [(type, name)] = e.Value.Trim ();
					break;
				}
			}
		}

		/// <summary>"layout", "id", "string", ... and the name of a resource id of the app or of Android.Resource.</summary>
		public static (string Type, string Name) NameOf(int id) =>
			names.TryGetValue (id, out var n) ? n : throw new KeyNotFoundException ("Resource ID #0x" + id.ToString ("x"));

		/// <summary>The id of a resource by type and name (e.g. "id", "buttonLogin"); 0 when there is none.</summary>
		public static int IdOf(string type, string name) => ids.TryGetValue ((type, name), out int id) ? id : 0;

		/// <summary>The XML of a layout, menu or anim resource.</summary>
		public static XDocument Xml(int id)
		{
			var (type, name) = NameOf (id);
			if (name.StartsWith ("android:") && Framework.TryGetValue (name, out string xml))
				return XDocument.Parse (xml);
			foreach (string ext in new [] { ".axml", ".xml" }) {
				string file = Path.Combine (folder, "Resources", type, name + ext);
				if (File.Exists (file))
					return XDocument.Load (file);
			}
			throw new KeyNotFoundException ("Resource ID #0x" + id.ToString ("x") + " (" + type + "/" + name + ") has no XML");
		}

		/// <summary>A value from Resources/values: string, color (as ARGB), dimen (in px), string-array.</summary>
		public static string GetString(int id) => Resolve (Value (id, "string"));
		public static int GetColor(int id) => ParseColor (Resolve (Value (id, "color")));
		public static float GetDimension(int id) => ParseDimension (Value (id, "dimen"));
		public static string[] GetStringArray(int id)
		{
			var (type, name) = NameOf (id);
			if (type != "array" || !arrays.TryGetValue (name, out string[] items))
				throw new KeyNotFoundException ("String array resource ID #0x" + id.ToString ("x"));
			return items.Select (Resolve).ToArray ();
		}

		static string Value(int id, string expected)
		{
			var (type, name) = NameOf (id);
			if (type == expected && values.TryGetValue ((type, name), out string value))
				return value;
			if (type == "color" && Colors.TryGetValue (name, out string framework))
				return framework;
			throw new KeyNotFoundException (expected + " resource ID #0x" + id.ToString ("x"));
		}

		/// <summary>Resolves a reference written in XML ("@string/x", "@color/x", "#ff0000", "@+id/x").</summary>
		public static string Resolve(string value)
		{
			if (string.IsNullOrEmpty (value) || value [0] != '@' || value.IndexOf ('/') < 0)
				return Unescape (value);
			string reference = value.Substring (value.StartsWith ("@+") ? 2 : 1);
			int slash = reference.IndexOf ('/');
			string type = reference.Substring (0, slash), name = reference.Substring (slash + 1);
			if (type.StartsWith ("android:")) {
				type = type.Substring (8);
				name = "android:" + name;
			}
			if (type == "color" && name.StartsWith ("android:") && Colors.TryGetValue (name, out string framework))
				return framework;
			if ((type == "string" || type == "color" || type == "dimen") && values.TryGetValue ((type, name), out string v))
				return Resolve (v);
			int id = IdOf (type, name);
			if (id == 0)
				throw new KeyNotFoundException ("No resource " + value);
			return id.ToString (CultureInfo.InvariantCulture);
		}

		static string Unescape(string value) =>
			value?.Replace ("\\'", "'").Replace ("\\\"", "\"").Replace ("\\n", "\n").Replace ("\\t", "\t");

		/// <summary>"#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" as an ARGB int.</summary>
		public static int ParseColor(string value)
		{
			string hex = value.TrimStart ('#');
			if (hex.Length <= 4)
				hex = string.Concat (hex.Select (c => new string (c, 2)));
			if (hex.Length == 6)
				hex = "ff" + hex;
			return unchecked((int)uint.Parse (hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
		}

		/// <summary>A dimension ("12dp", "14sp", "3px", "2pt", "1in", "5mm") in px, at the stand-in's density of 1.</summary>
		public static float ParseDimension(string value)
		{
			value = Resolve (value).Trim ();
			int unit = value.Length;
			while (unit > 0 && char.IsLetter (value [unit - 1]))
				unit--;
			float number = float.Parse (value.Substring (0, unit), CultureInfo.InvariantCulture);
			switch (value.Substring (unit)) {
			case "pt": return number * 160f / 72f;
			case "in": return number * 160f;
			case "mm": return number * 160f / 25.4f;
			default: return number;
			}
		}

		/// <summary>The full path of a file under the app's Assets/ folder.</summary>
		public static string AssetPath(string name)
		{
			string path = Path.Combine (folder, "Assets", name.Replace ('/', Path.DirectorySeparatorChar));
			if (!File.Exists (path))
				throw new FileNotFoundException (name, path);
			return path;
		}

		static readonly Dictionary<string, string> Colors = new Dictionary<string, string> {
			{ "android:white", "#ffffffff" }, { "android:black", "#ff000000" },
		};

		// Android's own layouts that the app inflates, as their XML has them.
		const string ns = "xmlns:android=\"http://schemas.android.com/apk/res/android\"";
		static readonly Dictionary<string, string> Framework = new Dictionary<string, string> {
			{ "android:simple_list_item_1", "<TextView " + ns + " android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" />" },
			{ "android:simple_list_item_2", "<TwoLineListItem " + ns + " android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\">"
				+ "<TextView android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" />"
				+ "<TextView android:id=\"@android:id/text2\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" /></TwoLineListItem>" },
			{ "android:simple_spinner_item", "<TextView " + ns + " android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" />" },
			{ "android:simple_spinner_dropdown_item", "<CheckedTextView " + ns + " android:id=\"@android:id/text1\" android:layout_width=\"match_parent\" android:layout_height=\"wrap_content\" />" },
		};
	}
}
