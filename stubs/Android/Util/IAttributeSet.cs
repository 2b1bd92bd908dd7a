// Stand-in for Android.Util.IAttributeSet (Xamarin.Android): the attributes of a layout element.
using Android.Runtime;

namespace Android.Util
{
	public partial interface IAttributeSet : IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string name);
	}
}
