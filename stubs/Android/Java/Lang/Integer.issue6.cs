// Stand-in for Java.Lang.Integer (Xamarin.Android), named by Intent and Bundle extras.
namespace Java.Lang
{
	public sealed partial class Integer
	{
	}
}
