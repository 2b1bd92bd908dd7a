// Part of the Android stand-in for Android.Views.View: the layout attributes a view reads when it is inflated.
using System.Globalization;
using Android.Graphics.Drawables;

namespace Android.Views
{
	public partial class View
	{
		internal virtual void ReadAttributes(LayoutAttributeSet attrs)
		{
			if (attrs.Android("id") != null)
				Id = LayoutInflater.ResolveId(attrs.Android("id"));
			if (attrs.Android("visibility") != null)
				Visibility = LayoutInflater.ParseVisibility(attrs.Android("visibility"));
			if (attrs.Android("enabled") != null)
				Enabled = ParseBool(attrs.AndroidResolved("enabled"));
			if (attrs.Android("clickable") != null)
				Clickable = ParseBool(attrs.AndroidResolved("clickable"));
			int padding = (int)ParseDimension(attrs.AndroidResolved("padding"));
			SetPadding(Padding(attrs, "paddingLeft", padding), Padding(attrs, "paddingTop", padding), Padding(attrs, "paddingRight", padding), Padding(attrs, "paddingBottom", padding));
			// Android builds these through the parent's generateLayoutParams and throws when
			// layout_width or layout_height is missing, but here a missing size becomes
			// wrap_content.
			LayoutParameters = new ViewGroup.MarginLayoutParams(ParseSize(attrs.AndroidResolved("layout_width")), ParseSize(attrs.AndroidResolved("layout_height")));
			var background = attrs.Android("background");
			if (background != null)
				Background = background.StartsWith("#") || background.StartsWith("@color/") || background.StartsWith("@android:color/")
					? new ColorDrawable(Graphics.Color.ParseColor(attrs.AndroidResolved("background")))
					: new ResourceDrawable(background);
		}

		static int Padding(LayoutAttributeSet attrs, string name, int all) => attrs.Android(name) == null ? all : (int)ParseDimension(attrs.AndroidResolved(name));

		internal static bool ParseBool(string value) => value != null && value.Trim().ToLowerInvariant() == "true";

		internal static int ParseSize(string value) => value switch {
			null => ViewGroup.LayoutParams.WrapContent,
			"match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
			"wrap_content" => ViewGroup.LayoutParams.WrapContent,
			_ => (int)ParseDimension(value),
		};

		/// <summary>A dimension ("12dp", "14sp", "3px", "1.5") as a number of pixels, at the screen's density.</summary>
		internal static float ParseDimension(string value)
		{
			if (value == null)
				return 0;
			value = value.Trim();
			int end = 0;
			while (end < value.Length && (char.IsDigit(value[end]) || value[end] == '.' || value[end] == '-'))
				end++;
			if (!float.TryParse(value.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
				return 0;
			var unit = value.Substring(end);
			// Here pt, in and mm count as plain pixels and sp ignores the font scale, unlike
			// Android.
			return unit == "dp" || unit == "dip" || unit == "sp" ? f * Util.DisplayMetrics.Screen.Density : f;
		}

		internal static int ParseInt(string value, int fallback)
			=> int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : fallback;
	}
}
