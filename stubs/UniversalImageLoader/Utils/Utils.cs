// Stand-in for the Universal Image Loader binding's helpers (Com.Nostra13.Universalimageloader.Utils).
using Android.Content;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Cache.Memory;

namespace Com.Nostra13.Universalimageloader.Utils
{
	public static partial class StorageUtils
	{
		/// <summary>The cache folder at the path (made when missing).</summary>
		public static Java.IO.File GetOwnCacheDirectory(Context context, string cacheDir)
		{
			var dir = new Java.IO.File(cacheDir);
			dir.Mkdirs();
			return dir;
		}
	}

	public static partial class MemoryCacheUtils
	{
		public static void RemoveFromCache(string imageUri, IMemoryCache memoryCache) => memoryCache.Remove(imageUri);
	}

	public static partial class DiskCacheUtils
	{
		public static bool RemoveFromCache(string imageUri, IDiskCache diskCache) => diskCache.Remove(imageUri);
	}
}
