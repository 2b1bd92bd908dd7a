// Stand-in for Universal Image Loader's ImageLoader, its memory and disk caches and their utils
// (Com.Nostra13.Universalimageloader.*): downloads an image, keeps it in both caches and shows it
// in the ImageView.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.Graphics;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Cache.Memory;

namespace Com.Nostra13.Universalimageloader.Cache.Memory
{
	public partial interface IMemoryCache
	{
		Bitmap Get(string key);
		bool Put(string key, Bitmap value);
		Bitmap Remove(string key);
	}

	public partial class WeakMemoryCache : Java.Lang.Object, IMemoryCache
	{
		readonly Dictionary<string, WeakReference<Bitmap>> map = new Dictionary<string, WeakReference<Bitmap>>();

		public Bitmap Get(string key)
		{
			lock (map)
				return map.TryGetValue(key, out var r) && r.TryGetTarget(out var b) ? b : null;
		}

		public bool Put(string key, Bitmap value)
		{
			lock (map)
				map[key] = new WeakReference<Bitmap>(value);
			return true;
		}

		public Bitmap Remove(string key)
		{
			var b = Get(key);
			lock (map)
				map.Remove(key);
			return b;
		}
	}
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc
{
	public partial interface IDiskCache
	{
		byte[] Get(string imageUri);
		bool Save(string imageUri, byte[] data);
		bool Remove(string imageUri);
	}

	/// <summary>Keeps each image in a file of the cache folder, named by the hash of its address.</summary>
	public partial class UnlimitedDiskCache : Java.Lang.Object, IDiskCache
	{
		readonly string folder;

		public UnlimitedDiskCache(string folder)
		{
			this.folder = folder;
		}

		string PathOf(string uri) => System.IO.Path.Combine(folder, ((uint)uri.GetHashCode()).ToString());

		public byte[] Get(string imageUri) => System.IO.File.Exists(PathOf(imageUri)) ? System.IO.File.ReadAllBytes(PathOf(imageUri)) : null;

		public bool Save(string imageUri, byte[] data)
		{
			System.IO.Directory.CreateDirectory(folder);
			System.IO.File.WriteAllBytes(PathOf(imageUri), data);
			return true;
		}

		public bool Remove(string imageUri)
		{
			if (!System.IO.File.Exists(PathOf(imageUri)))
				return false;
			System.IO.File.Delete(PathOf(imageUri));
			return true;
		}
	}
}

namespace Com.Nostra13.Universalimageloader.Core
{
	public partial class ImageLoader : Java.Lang.Object
	{
		static readonly ImageLoader instance = new ImageLoader();

		public static ImageLoader Instance => instance;

		public IMemoryCache MemoryCache { get; internal set; } = new WeakMemoryCache();

		public IDiskCache DiskCache { get; internal set; } = new UnlimitedDiskCache(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uil-images"));

		/// <summary>Shows the image at uri in the view: from memory, else from disk, else downloaded. A failed load leaves the view as it was.</summary>
		public void DisplayImage(string uri, ImageView imageView)
		{
			var bitmap = MemoryCache.Get(uri);
			if (bitmap == null)
			{
				var data = DiskCache.Get(uri);
				try
				{
					if (data == null)
					{
						using (var client = new HttpClient())
							data = client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
						DiskCache.Save(uri, data);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("ImageLoader: " + e.Message);
					return;
				}
				bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
				if (bitmap == null)
					return;
				MemoryCache.Put(uri, bitmap);
			}
			imageView.SetImageBitmap(bitmap);
		}
	}
}

namespace Com.Nostra13.Universalimageloader.Utils
{
	public partial class MemoryCacheUtils : Java.Lang.Object
	{
		public static void RemoveFromCache(string imageUri, IMemoryCache memoryCache)
		{
			memoryCache.Remove(imageUri);
		}
	}

	public partial class DiskCacheUtils : Java.Lang.Object
	{
		public static bool RemoveFromCache(string imageUri, IDiskCache diskCache) => diskCache.Remove(imageUri);
	}
}
