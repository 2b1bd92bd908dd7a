// Stand-in for Android.Net.ConnectivityManager and NetworkInfo (Xamarin.Android): the host's network
// is up unless the host or a test turns it off.
namespace Android.Net
{
	public partial class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>Whether the stand-in device has a network connection.</summary>
		public static bool NetworkAvailable { get; set; } = true;

		public NetworkInfo ActiveNetworkInfo => NetworkAvailable ? new NetworkInfo () : null;
	}

	public partial class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => ConnectivityManager.NetworkAvailable;
	}
}
