// Stand-in for Android.Widget.CompoundButton, CheckBox, Switch, RadioButton and RadioGroup (Xamarin.Android):
// setting Checked (in code or by the host's tap) raises CheckedChange.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public abstract partial class CompoundButton : Button
	{
		protected internal override string ScreenState => Checked ? "checked" : "unchecked";

		bool isChecked;

		protected CompoundButton(Context context) : base(context)
		{
		}

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => isChecked;
			set {
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				(Parent as RadioGroup)?.ChildChecked(this as RadioButton, value);
			}
		}

		public virtual void Toggle() => Checked = !Checked;

		/// <summary>Host-facing (and Android's): a tap toggles the button, then raises Click.</summary>
		public override bool PerformClick()
		{
			// In this stub a disabled button is neither toggled nor clicked and gives false,
			// unlike Android, whose performClick toggles even a disabled button; an enabled one
			// gives true here whether or not a click listener ran, where Android returns whether
			// one handled it.
			if (!Enabled)
				return false;
			Toggle();
			base.PerformClick();
			return true;
		}

		internal override void ReadAttributes(LayoutAttributeSet attrs)
		{
			base.ReadAttributes(attrs);
			if (attrs.Android("checked") != null)
				isChecked = ParseBool(attrs.AndroidResolved("checked"));
		}

		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public partial class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public partial class Switch : CompoundButton
	{
		public Switch(Context context) : base(context)
		{
		}

		public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public partial class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context)
		{
		}

		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>A tap checks a radio button; it does not uncheck it.</summary>
		public override void Toggle()
		{
			if (!Checked)
				Checked = true;
		}
	}

	public partial class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context)
		{
		}

		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>A radio button of the group that gets checked unchecks the others.</summary>
		internal void ChildChecked(RadioButton button, bool isChecked)
		{
			if (button == null || !isChecked)
				return;
			for (int i = 0; i < ChildCount; i++)
				if (GetChildAt(i) is RadioButton other && other != button && other.Checked)
					other.Checked = false;
		}
	}
}
