// Stand-in for Android.Content.Res.TypedArray (Xamarin.Android): a custom view's styled attributes,
// read from the attribute set of its layout element by the names of the styleable's attrs.
using System.Globalization;
using Android.Util;

namespace Android.Content.Res
{
	public partial class TypedArray : Java.Lang.Object
	{
		readonly string[] values;

		internal TypedArray (IAttributeSet set, int[] attrs)
		{
			values = new string [attrs.Length];
			for (int i = 0; set != null && i < set.AttributeCount; i++) {
				var name = set.GetAttributeName (i);
				name = name.Substring (name.IndexOf (':') + 1);
				for (int a = 0; a < attrs.Length; a++)
					if (AppResources.NameOf (attrs [a]).Name == name)
						values [a] = AppResources.Resolve (set.GetAttributeValue (i));
			}
		}

		public string GetString (int index) => values [index];

		public Android.Graphics.Color GetColor (int index, int defValue)
		{
			var text = values [index];
			if (string.IsNullOrEmpty (text) || text [0] != '#')
				return new Android.Graphics.Color (defValue);
			uint argb = uint.Parse (text.Substring (1), NumberStyles.HexNumber);
			if (text.Length <= 7)
				argb |= 0xff000000;
			return new Android.Graphics.Color ((int)argb);
		}

		public float GetDimension (int index, float defValue)
		{
			var text = values [index];
			if (string.IsNullOrEmpty (text))
				return defValue;
			int end = text.Length;
			while (end > 0 && char.IsLetter (text [end - 1]))
				end--;
			float value = float.Parse (text.Substring (0, end), CultureInfo.InvariantCulture);
			switch (text.Substring (end)) {
			// Here "sp" is scaled by Density, unlike Android, which uses the scaled density; "pt",
			// "in" and "mm" come back unconverted, while Android converts them.
			case "dp": case "dip": case "sp": return value * DisplayMetrics.Screen.Density;
			default: return value;
			}
		}

		public void Recycle ()
		{
		}
	}
}
