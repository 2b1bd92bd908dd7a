// Stand-in for Android.Widget.TextView, EditText and Button (Xamarin.Android): text changes raise the text events.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
	public partial class TextView : View
	{
		protected internal override string ScreenState => Text.Length == 0 && !string.IsNullOrEmpty(Hint) ? "hint=\"" + Hint + "\"" : null;

		string text = "";
		ICharSequence formatted;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>The text; setting it (in code or by the host's typing) raises TextChanged and AfterTextChanged.</summary>
		public string Text
		{
			get => text;
			set => ChangeText(value ?? "", null);
		}

		public ICharSequence TextFormatted
		{
			get => formatted ?? new SpannedString(text);
			set => ChangeText(value?.ToString() ?? "", value);
		}

		public void SetText(string text) => Text = text;

		void ChangeText(string value, ICharSequence styled)
		{
			string old = text;
			text = value;
			formatted = styled;
			TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(value)));
		}

		public string Hint { get; set; }
		public Color CurrentTextColor { get; private set; } = Color.Black;
		public float TextSize { get; set; } = 14;
		public GravityFlags Gravity { get; set; }
		public Typeface Typeface { get; private set; }
		public IKeyListener KeyListener { get; set; }

		public void SetTextColor(Color color)
		{
			CurrentTextColor = color;
		}

		/// <summary>A size in scaled pixels (sp).</summary>
		public void SetTextSize(float size) => SetTextSize(ComplexUnitType.Sp, size);

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			// The unit is ignored and TextSize keeps the number as given, unlike Android, where
			// TextSize reads back in pixels.
			TextSize = size;
		}

		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
			Typeface = Typeface.Create(tf, style);
		}

		public void SetWidth(int pixels)
		{
			// This stub sets the layout width, unlike Android, whose SetWidth fixes the view's
			// minimum and maximum width and leaves LayoutParameters alone.
			LayoutParameters ??= new ViewGroup.LayoutParams(pixels, ViewGroup.LayoutParams.WrapContent);
			LayoutParameters.Width = pixels;
		}

		internal override void ReadAttributes(LayoutAttributeSet attrs)
		{
			base.ReadAttributes(attrs);
			if (attrs.Android("text") != null)
				text = attrs.AndroidResolved("text");
			if (attrs.Android("hint") != null)
				Hint = attrs.AndroidResolved("hint");
		}
	}

	public partial class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public partial class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
