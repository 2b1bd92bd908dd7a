// Stand-in for the Universal Image Loader binding's caches (Com.Nostra13.Universalimageloader.Cache.*): a memory cache
// of bitmaps held weakly, and a disk cache of the downloaded files in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.Graphics;

namespace Com.Nostra13.Universalimageloader.Cache.Memory
{
	public partial interface IMemoryCache
	{
		Bitmap Get(string key);
		bool Put(string key, Bitmap value);
		Bitmap Remove(string key);
		ICollection<string> Keys();
		void Clear();
	}
}

namespace Com.Nostra13.Universalimageloader.Cache.Memory.Impl
{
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
			lock (map) {
				var b = Get(key);
				map.Remove(key);
				return b;
			}
		}

		public ICollection<string> Keys()
		{
			lock (map)
				return new List<string>(map.Keys);
		}

		public void Clear()
		{
			lock (map)
				map.Clear();
		}
	}
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc
{
	public partial interface IDiskCache
	{
		Java.IO.File Directory { get; }
		Java.IO.File Get(string imageUri);
		bool Save(string imageUri, Stream imageStream);
		bool Remove(string imageUri);
		void Clear();
	}
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc.Impl
{
	/// <summary>Keeps every downloaded image as a file named by the hash of its URL.</summary>
	public partial class UnlimitedDiskCache : Java.Lang.Object, IDiskCache
	{
		public UnlimitedDiskCache(Java.IO.File cacheDir)
		{
			Directory = cacheDir;
		}

		public Java.IO.File Directory { get; }

		/// <summary>
		/// Files are named by the upper-case hex SHA-1 of the URI's UTF-8 bytes. The library's
		/// default name generator for this cache uses the URI's hash code, so these names differ
		/// from the library's.
		/// </summary>
		string PathOf(string imageUri)
			=> System.IO.Path.Combine(Directory.ToString(), Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(imageUri))));

		public Java.IO.File Get(string imageUri) => new Java.IO.File(PathOf(imageUri));

		public bool Save(string imageUri, Stream imageStream)
		{
			System.IO.Directory.CreateDirectory(Directory.ToString());
			using (var file = System.IO.File.Create(PathOf(imageUri)))
				imageStream.CopyTo(file);
			return true;
		}

		public bool Remove(string imageUri)
		{
			var path = PathOf(imageUri);
			if (!System.IO.File.Exists(path))
				return false;
			System.IO.File.Delete(path);
			return true;
		}

		public void Clear()
		{
			if (System.IO.Directory.Exists(Directory.ToString()))
				foreach (var f in System.IO.Directory.GetFiles(Directory.ToString()))
					System.IO.File.Delete(f);
		}
	}
}
