// Stand-in for Android.Net.ConnectivityManager and NetworkInfo (Xamarin.Android): the active
// network is the machine's when one of its interfaces is up.
using System.Net.NetworkInformation;

namespace Android.Net
{
	public partial class ConnectivityManager : Java.Lang.Object
	{
		public virtual NetworkInfo ActiveNetworkInfo => NetworkInterface.GetIsNetworkAvailable() ? new NetworkInfo(true) : null;
	}

	public partial class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(bool connected)
		{
			IsConnected = connected;
		}

		public virtual bool IsConnected { get; private set; }
	}
}
