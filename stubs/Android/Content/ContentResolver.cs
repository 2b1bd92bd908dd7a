// Stand-in for Android.Content.ContentResolver (Xamarin.Android): opens file:// and plain-path URIs.
using System.IO;

namespace Android.Content
{
	public partial class ContentResolver : Java.Lang.Object
	{
		public Stream OpenInputStream (Android.Net.Uri uri)
		{
			var text = uri.ToString ();
			var path = text.StartsWith ("file://") ? new System.Uri (text).LocalPath : text;
			if (!File.Exists (path))
				throw new FileNotFoundException (text);
			return File.OpenRead (path);
		}
	}
}
