// Stand-in for Java.Lang.Thread (Xamarin.Android): the members the app calls.
namespace Java.Lang
{
	public partial class Thread : Object
	{
		public static void Sleep(long time) => System.Threading.Thread.Sleep(System.TimeSpan.FromMilliseconds(time));
	}
}
