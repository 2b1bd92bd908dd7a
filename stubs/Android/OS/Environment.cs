// Stand-in for Android.OS.Environment (Xamarin.Android): external storage is a folder beside the app's data.
using System.IO;

namespace Android.OS
{
	public partial class Environment : Java.Lang.Object
	{
		public static Java.IO.File ExternalStorageDirectory {
			get {
				var path = Path.Combine (Android.App.Host.DataDirectory, "sdcard");
				Directory.CreateDirectory (path);
				return new Java.IO.File (path);
			}
		}
	}
}
