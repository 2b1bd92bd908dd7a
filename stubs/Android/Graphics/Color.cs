// Stand-in for Android.Graphics.Color (Xamarin.Android): an ARGB colour struct with its int casts.
using System;
using System.Globalization;

namespace Android.Graphics
{
	public partial struct Color
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
		}

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public int ToArgb() => argb;

		public static implicit operator int(Color c) => c.argb;

		public static explicit operator Color(int argb) => new Color(argb);

		public static bool operator ==(Color a, Color b) => a.argb == b.argb;

		public static bool operator !=(Color a, Color b) => a.argb != b.argb;

		public override bool Equals(object obj) => obj is Color c && c.argb == argb;

		public override int GetHashCode() => argb;

		public override string ToString() => "#" + argb.ToString("X8");

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Gray => new Color(unchecked((int)0xFF808080));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Orange => new Color(unchecked((int)0xFFFFA500));
		public static Color Transparent => new Color(0);


		/// <summary>"#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".</summary>
		public static Color ParseColor(string colorString)
		{
			// Unlike Android, the '#' is optional, surrounding white space is trimmed, and the
			// short forms are widened digit by digit, so "#F80" becomes "FF8800" and then
			// 0xFFFF8800. Colour names such as "red", which Android accepts, throw here.
			var hex = colorString?.Trim().TrimStart('#') ?? "";
			if (hex.Length == 3 || hex.Length == 4) {
				var wide = "";
				foreach (char c in hex)
					wide += new string(c, 2);
				hex = wide;
			}
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
				throw new ArgumentException("Unknown color: " + colorString);
			if (hex.Length == 6)
				value |= 0xFF000000;
			return new Color(unchecked((int)value));
		}

		public static void ColorToHSV(Color color, float[] hsv)
		{
			float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
			float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
			float h = 0;
			if (d > 0) {
				if (max == r)
					h = 60 * (((g - b) / d) % 6);
				else if (max == g)
					h = 60 * ((b - r) / d + 2);
				else
					h = 60 * ((r - g) / d + 4);
			}
			if (h < 0)
				h += 360;
			hsv[0] = h;
			hsv[1] = max == 0 ? 0 : d / max;
			hsv[2] = max;
		}

		public static Color HSVToColor(float[] hsv) => HSVToColor(255, hsv);

		public static Color HSVToColor(int alpha, float[] hsv)
		{
			float h = ((hsv[0] % 360) + 360) % 360, s = Math.Clamp(hsv[1], 0, 1), v = Math.Clamp(hsv[2], 0, 1);
			float c = v * s, x = c * (1 - Math.Abs((h / 60) % 2 - 1)), m = v - c;
			float r, g, b;
			if (h < 60) { r = c; g = x; b = 0; }
			else if (h < 120) { r = x; g = c; b = 0; }
			else if (h < 180) { r = 0; g = c; b = x; }
			else if (h < 240) { r = 0; g = x; b = c; }
			else if (h < 300) { r = x; g = 0; b = c; }
			else { r = c; g = 0; b = x; }
			return new Color((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255), alpha);
		}
	}
}
