// Stand-in for Android.Content.Res.AssetManager (Xamarin.Android): files of the app's Assets/ folder.
using System.IO;

namespace Android.Content.Res
{
	public sealed partial class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager ();

		public Stream Open (string fileName) => File.OpenRead (AppResources.AssetPath (fileName));
	}
}
