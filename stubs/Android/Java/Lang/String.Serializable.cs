// Stand-in for Java.Lang.String (Xamarin.Android): a Java string is serializable (a string extra read as one).
namespace Java.Lang
{
	public sealed partial class String : Java.IO.ISerializable
	{
	}
}
