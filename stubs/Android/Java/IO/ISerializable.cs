// Stand-in for Java.IO.ISerializable (Xamarin.Android), named by Intent.GetSerializableExtra.
namespace Java.IO
{
	public partial interface ISerializable : Android.Runtime.IJavaObject
	{
	}
}
