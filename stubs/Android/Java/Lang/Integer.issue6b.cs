// Stand-in for Java.Lang.Integer and Object's int conversions (Xamarin.Android), only what issue 6b's views need.
namespace Java.Lang
{
	public sealed partial class Integer : Object
	{
		readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public int IntValue() => value;

		public static explicit operator Integer(int value) => new Integer(value);

		public override string ToString() => value.ToString();
	}

	public partial class Object
	{
		public static implicit operator Object(int value) => new Integer(value);

		public static explicit operator int(Object value) => ((Integer)value).IntValue();
	}
}
