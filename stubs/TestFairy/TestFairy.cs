// Stand-in for the TestFairy component (Com.Testfairy.TestFairy): the session it would record is only noted.
using Android.Content;

namespace Com.Testfairy
{
	public partial class TestFairy : Java.Lang.Object
	{
		/// <summary>The app token of the started session (null before Begin).</summary>
		public static string AppToken { get; private set; }

		public static void Begin(Context context, string appToken)
		{
			AppToken = appToken;
		}
	}
}
