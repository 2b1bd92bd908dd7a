// Stand-in for Android.Content.Res.TypedArray (Xamarin.Android): a layout element's values for a styleable's attributes
// (the app's own attributes, matched by the names AppResources.NameOf gives their ids).
using System;
using System.Globalization;
using Android.Graphics;
using Android.Views;

namespace Android.Content.Res
{
	public partial class TypedArray : Java.Lang.Object
	{
		readonly string[] values;

		internal TypedArray(string[] values)
		{
			this.values = values;
		}

		public bool HasValue(int index) => index >= 0 && index < values.Length && values[index] != null;

		string Value(int index) => HasValue(index) ? values[index] : null;

		public string GetString(int index) => Value(index);

		public Color GetColor(int index, int defValue) => Value(index) is string v ? Color.ParseColor(v) : new Color(defValue);

		public float GetDimension(int index, float defValue) => Value(index) is string v ? View.ParseDimension(v) : defValue;

		public void Recycle()
		{
		}

		/// <summary>The values of the attributes (by their resource ids) that a layout element sets, resolved.</summary>
		internal static TypedArray Obtain(Util.IAttributeSet set, int[] attrs)
		{
			var values = new string[attrs.Length];
			if (set is LayoutAttributeSet element)
				for (int i = 0; i < attrs.Length; i++)
					values[i] = element.Resolved(AppResources.NameOf(attrs[i]).Name);
			return new TypedArray(values);
		}
	}
}
