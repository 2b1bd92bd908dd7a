// Stand-in for Android.OS.Looper (Xamarin.Android): the count of messages posted, for the host shell to see the UI thread settle.
namespace Android.OS
{
	public sealed partial class Looper
	{
		/// <summary>How many messages have been posted to this looper so far.</summary>
		internal long Posted { get { lock (gate) return seq; } }
	}
}
