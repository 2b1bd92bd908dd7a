// Stand-in for Android.Widget.NumberPicker and TimePicker (Xamarin.Android): values the host can set as the user's
// choice (NumberPicker.ValueChanged; a TimePicker's CurrentHour and CurrentMinute).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class NumberPicker : LinearLayout
	{
		protected internal override string ScreenState => "value=" + DisplayedValue;

		int value, minValue, maxValue;
		string[] displayedValues;

		public NumberPicker(Context context) : base(context)
		{
		}

		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		public int MinValue
		{
			get => minValue;
			// A negative minimum is accepted here, and a minimum above the maximum raises the
			// maximum. Android throws for a negative minimum and leaves the maximum alone.
			set {
				minValue = value;
				maxValue = Math.Max(maxValue, value);
				this.value = Math.Clamp(this.value, minValue, maxValue);
			}
		}

		public int MaxValue
		{
			get => maxValue;
			set {
				maxValue = value;
				minValue = Math.Min(minValue, value);
				this.value = Math.Clamp(this.value, minValue, maxValue);
			}
		}

		/// <summary>Set in code: no ValueChanged (as Android).</summary>
		public int Value
		{
			get => value;
			set => this.value = Math.Clamp(value, minValue, maxValue);
		}

		public void SetDisplayedValues(string[] displayedValues) => this.displayedValues = displayedValues;

		public string[] GetDisplayedValues() => displayedValues;

		/// <summary>What the picker shows for its value.</summary>
		public string DisplayedValue => displayedValues != null && value - minValue >= 0 && value - minValue < displayedValues.Length
			? displayedValues[value - minValue] : value.ToString();

		/// <summary>Host-facing: the user scrolls the picker to a value; raises ValueChanged.</summary>
		public void PickByUser(int newValue)
		{
			int old = value;
			Value = newValue;
			if (old != value)
				ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, value));
		}

		public partial class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal)
			{
				Picker = picker;
				OldVal = oldVal;
				NewVal = newVal;
			}

			public NumberPicker Picker { get; }
			public int OldVal { get; }
			public int NewVal { get; }
		}
	}

	public partial class TimePicker : FrameLayout
	{
		protected internal override string ScreenState => $"time={hour:00}:{minute:00}";

		int hour, minute;

		public TimePicker(Context context) : base(context)
		{
		}

		public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Java.Lang.Integer CurrentHour
		{
			get => new Java.Lang.Integer(hour);
			set => SetTime(value.IntValue(), minute);
		}

		public Java.Lang.Integer CurrentMinute
		{
			get => new Java.Lang.Integer(minute);
			set => SetTime(hour, value.IntValue());
		}

		void SetTime(int h, int m)
		{
			hour = h;
			minute = m;
		}
	}
}
