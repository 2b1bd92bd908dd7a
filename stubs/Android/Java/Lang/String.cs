// Stand-in for Java.Lang.String and Java.Lang.ICharSequence (Xamarin.Android).
namespace Java.Lang
{
	public partial interface ICharSequence : Android.Runtime.IJavaObject
	{
	}

	public sealed partial class String : Object, ICharSequence
	{
		readonly string value;

		public String(string value)
		{
			this.value = value ?? "";
		}

		public override string ToString() => value;

		public override bool Equals(Object obj) => obj is String other && other.value == value;

		public override int GetHashCode() => value.GetHashCode();
	}
}
