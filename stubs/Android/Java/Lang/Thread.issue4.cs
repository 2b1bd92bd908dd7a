// Stand-in for java.lang.Thread's static Sleep (Java.Lang.Thread of Xamarin.Android; issue 4's part).
namespace Java.Lang
{
	public partial class Thread : Java.Lang.Object
	{
		public static void Sleep(long millis)
		{
			System.Threading.Thread.Sleep((int)millis);
		}
	}
}
