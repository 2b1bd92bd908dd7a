// Stand-in for Android.Util.IAttributeSet (Xamarin.Android): the attributes of a layout element.
namespace Android.Util
{
	public partial interface IAttributeSet : Android.Runtime.IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName (int index);
		string GetAttributeValue (int index);
	}
}
