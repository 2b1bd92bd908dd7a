// Stand-in for Java.Lang.Number and Java.Lang.Integer (Xamarin.Android).
namespace Java.Lang
{
	public abstract partial class Number : Object
	{
		public abstract int IntValue();
	}

	public sealed partial class Integer : Number
	{
		readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public static explicit operator Integer(int value) => new Integer(value);

		public override int IntValue() => value;

		public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

		public override bool Equals(Object obj) => obj is Integer other && other.value == value;

		public override int GetHashCode() => value;
	}
}
