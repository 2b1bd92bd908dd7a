// Stand-in for Java.Util.UUID (Xamarin.Android): the shell 002's binding names; the Bluetooth stand-in writes its members.
namespace Java.Util
{
	public sealed partial class UUID : Java.Lang.Object
	{
	}
}
