// Stand-in for Android.Graphics.Paint, Path and Typeface (Xamarin.Android): the settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
	public partial class Paint : Java.Lang.Object
	{
		public Paint()
		{
		}

		public Paint(PaintFlags flags)
		{
			AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);
		}

		public Color Color { get; set; } = Color.Black;
		public bool AntiAlias { get; set; }
		public float StrokeWidth { get; set; }
		public float TextSize { get; set; } = 12;
		public Align TextAlign { get; set; } = Align.Left;
		public Style CurrentStyle { get; private set; } = Style.Fill;

		public void SetStyle(Style style)
		{
			CurrentStyle = style;
		}

		/// <summary>No font metrics: each character is taken as half the text size wide.</summary>
		public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2;

		public partial class Style : Java.Lang.Object
		{
			readonly string name;

			Style(string name)
			{
				this.name = name;
			}

			public static Style Fill { get; } = new Style("FILL");
			public static Style Stroke { get; } = new Style("STROKE");
			public static Style FillAndStroke { get; } = new Style("FILL_AND_STROKE");

			public override string ToString() => name;
		}

		public partial class Align : Java.Lang.Object
		{
			readonly string name;

			Align(string name)
			{
				this.name = name;
			}

			public static Align Left { get; } = new Align("LEFT");
			public static Align Center { get; } = new Align("CENTER");
			public static Align Right { get; } = new Align("RIGHT");

			public override string ToString() => name;
		}
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
	}

	public partial class Path : Java.Lang.Object
	{
		/// <summary>The path's operations, as written ("M x y", "L x y", ...).</summary>
		public List<string> Operations { get; } = new List<string>();

		public void Reset() => Operations.Clear();
		public void MoveTo(float x, float y) => Operations.Add($"M {x} {y}");
		public void LineTo(float x, float y) => Operations.Add($"L {x} {y}");
		public void QuadTo(float x1, float y1, float x2, float y2) => Operations.Add($"Q {x1} {y1} {x2} {y2}");
		public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => Operations.Add($"C {x1} {y1} {x2} {y2} {x3} {y3}");
		/// <summary>
		/// The oval and forceMoveTo are dropped, so only the angles are recorded, and ArcTo and
		/// AddArc give the same entry, while Android's Path adds the arc's geometry.
		/// </summary>
		public void ArcTo(RectF oval, float startAngle, float sweepAngle, bool forceMoveTo) => Operations.Add($"A {startAngle} {sweepAngle}");
		public void AddArc(RectF oval, float startAngle, float sweepAngle) => Operations.Add($"A {startAngle} {sweepAngle}");
		/// <summary>
		/// The direction is ignored, so Cw and Ccw record the same entry.
		/// </summary>
		public void AddCircle(float x, float y, float radius, Direction dir) => Operations.Add($"O {x} {y} {radius}");

		public partial class Direction : Java.Lang.Object
		{
			Direction()
			{
			}

			public static Direction Cw { get; } = new Direction();
			public static Direction Ccw { get; } = new Direction();
		}
	}

	public partial class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public string Family { get; }
		public TypefaceStyle Style { get; }

		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Family ?? "sans-serif", style);
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}
}
