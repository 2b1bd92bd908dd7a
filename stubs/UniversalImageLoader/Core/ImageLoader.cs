// Stand-in for the Universal Image Loader binding (Com.Nostra13.Universalimageloader.Core.ImageLoader): DisplayImage
// loads the image at a URL (http/https, file:// or a plain path) off the UI thread, keeps it in the memory and disk
// caches, and sets it into the ImageView on the UI thread (as a Bitmap; an image it can't decode is shown by its URL).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Cache.Disc;
using Com.Nostra13.Universalimageloader.Cache.Memory;
using Com.Nostra13.Universalimageloader.Core.Display;

namespace Com.Nostra13.Universalimageloader.Core
{
	public partial class ImageLoader : Java.Lang.Object
	{
		static readonly ImageLoader instance = new ImageLoader();
		static readonly HttpClient http = new HttpClient();
		static readonly ConcurrentDictionary<string, SemaphoreSlim> uriLocks = new ConcurrentDictionary<string, SemaphoreSlim>();
		// The last address asked for each view: as in the library, a load that ends after its view was given another is dropped.
		static readonly ConditionalWeakTable<ImageView, string> viewUris = new ConditionalWeakTable<ImageView, string>();
		ImageLoaderConfiguration configuration;

		protected ImageLoader()
		{
		}

		public static ImageLoader Instance => instance;

		public bool IsInited => configuration != null;

		public IMemoryCache MemoryCache => Configuration.MemoryCache;

		public IDiskCache DiskCache => Configuration.DiskCache;

		ImageLoaderConfiguration Configuration => configuration ?? throw new InvalidOperationException("ImageLoader must be init with configuration before using");

		public void Init(ImageLoaderConfiguration configuration)
		{
			if (configuration == null)
				throw new ArgumentException("ImageLoader configuration can not be initialized with null");
			this.configuration ??= configuration;
		}

		public void ClearMemoryCache() => MemoryCache.Clear();

		public void ClearDiskCache() => DiskCache.Clear();

		public void DisplayImage(string uri, ImageView imageView) => DisplayImage(uri, imageView, null);

		public void DisplayImage(string uri, ImageView imageView, DisplayImageOptions options)
		{
			// As the library does: no view is a wrong argument, thrown to the caller.
			if (imageView == null)
				throw new ArgumentException("ImageView reference must not be null");
			var config = Configuration;
			options ??= config.DefaultDisplayImageOptions;
			var ui = new Handler(Looper.MainLooper);
			viewUris.AddOrUpdate(imageView, uri ?? string.Empty);
			if (string.IsNullOrEmpty(uri)) {
				imageView.SetImageBitmap(null);
				return;
			}
			// Bitmaps are keyed by the bare URI and are always put in memory here. The library
			// keys its memory cache by URI plus target size, and caches in memory only when the
			// options ask for it, which is off by default.
			var cached = config.MemoryCache.Get(uri);
			if (cached != null) {
				options.Displayer.Display(cached, imageView);
				return;
			}
			Task.Run(async () => {
				Bitmap bitmap = null;
				// As the library does, one load of a URI runs at a time: a later one finds the image in the caches.
				var uriLock = uriLocks.GetOrAdd(uri, _ => new SemaphoreSlim(1));
				await uriLock.WaitAsync();
				try {
					bitmap = config.MemoryCache.Get(uri);
					if (bitmap == null) {
						var data = await Load(uri, options.IsCacheOnDisk ? config.DiskCache : null);
						// ScaleType and Config are never read: the bytes are decoded at full size
						// with default settings. The library samples the image down to the view's
						// size by ScaleType and decodes with Config.
						bitmap = data == null ? null : BitmapFactory.DecodeByteArray(data, 0, data.Length);
						if (bitmap != null)
							config.MemoryCache.Put(uri, bitmap);
					}
				} catch (Exception) {
				} finally {
					uriLock.Release();
				}
				ui.Post(() => {
					if (!viewUris.TryGetValue(imageView, out var lastUri) || lastUri != uri)
						return;
					if (bitmap != null)
						options.Displayer.Display(bitmap, imageView);
					else
						imageView.SetImageSource(uri);
				});
			});
		}

		static async Task<byte[]> Load(string uri, IDiskCache diskCache)
		{
			var file = diskCache?.Get(uri);
			if (file != null && System.IO.File.Exists(file.ToString()))
				return System.IO.File.ReadAllBytes(file.ToString());
			byte[] data;
			if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				data = await http.GetByteArrayAsync(uri);
			else {
				var path = uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? uri.Substring("file://".Length) : uri;
				if (!System.IO.File.Exists(path))
					return null;
				data = System.IO.File.ReadAllBytes(path);
			}
			diskCache?.Save(uri, new MemoryStream(data));
			return data;
		}
	}

	public partial class ImageLoaderConfiguration : Java.Lang.Object
	{
		internal ImageLoaderConfiguration(Builder builder)
		{
			DefaultDisplayImageOptions = builder.Options ?? new DisplayImageOptions.Builder().Build();
			// When no memory cache is set, bitmaps are held only weakly here. The library's
			// default is a size-bounded LRU cache of strong references.
			MemoryCache = builder.Memory ?? new Cache.Memory.Impl.WeakMemoryCache();
			// When no disk cache is set, files go to a folder in the system temp path. The library
			// defaults to the app's cache directory, taken from the Context that this Builder
			// ignores.
			DiskCache = builder.Disk ?? new Cache.Disc.Impl.UnlimitedDiskCache(new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uil-images")));
		}

		public DisplayImageOptions DefaultDisplayImageOptions { get; }
		public IMemoryCache MemoryCache { get; }
		public IDiskCache DiskCache { get; }

		public partial class Builder : Java.Lang.Object
		{
			public Builder(Android.Content.Context context)
			{
			}

			internal DisplayImageOptions Options { get; private set; }
			internal IMemoryCache Memory { get; private set; }
			internal IDiskCache Disk { get; private set; }

			public Builder DefaultDisplayImageOptions(DisplayImageOptions options)
			{
				Options = options;
				return this;
			}

			public Builder MemoryCache(IMemoryCache memoryCache)
			{
				Memory = memoryCache;
				return this;
			}

			public Builder DiskCache(IDiskCache diskCache)
			{
				Disk = diskCache;
				return this;
			}

			/// <summary>The older name of DiskCache.</summary>
			public Builder DiscCache(IDiskCache diskCache) => DiskCache(diskCache);

			public ImageLoaderConfiguration Build() => new ImageLoaderConfiguration(this);
		}
	}

	public partial class DisplayImageOptions : Java.Lang.Object
	{
		internal DisplayImageOptions(Builder builder)
		{
			IsCacheOnDisk = builder.OnDisk;
			ScaleType = builder.Scale;
			Config = builder.Config;
			Displayer = builder.Displayer;
		}

		public bool IsCacheOnDisk { get; }
		public Assist.ImageScaleType ScaleType { get; }
		public Bitmap.Config Config { get; }
		public IBitmapDisplayer Displayer { get; }

		public partial class Builder : Java.Lang.Object
		{
			internal bool OnDisk { get; private set; }
			internal Assist.ImageScaleType Scale { get; private set; } = Assist.ImageScaleType.InSampleSizeBy2;
			internal Bitmap.Config Config { get; private set; } = Bitmap.Config.Argb8888;
			internal IBitmapDisplayer Displayer { get; private set; } = new SimpleBitmapDisplayer();

			public Builder CacheOnDisk(bool cacheOnDisk)
			{
				OnDisk = cacheOnDisk;
				return this;
			}

			public Builder ImageScaleType(Assist.ImageScaleType imageScaleType)
			{
				Scale = imageScaleType;
				return this;
			}

			public Builder BitmapConfig(Bitmap.Config bitmapConfig)
			{
				Config = bitmapConfig;
				return this;
			}

			public DisplayImageOptions Build() => new DisplayImageOptions(this);
		}
	}
}

namespace Com.Nostra13.Universalimageloader.Core.Assist
{
	public sealed partial class ImageScaleType : Java.Lang.Object
	{
		readonly string name;

		ImageScaleType(string name)
		{
			this.name = name;
		}

		public static ImageScaleType None { get; } = new ImageScaleType("NONE");
		public static ImageScaleType InSampleSizeBy2 { get; } = new ImageScaleType("IN_SAMPLE_POWER_OF_2");
		public static ImageScaleType Exactly { get; } = new ImageScaleType("EXACTLY");

		public override string ToString() => name;
	}
}

namespace Com.Nostra13.Universalimageloader.Core.Display
{
	public partial interface IBitmapDisplayer
	{
		void Display(Bitmap bitmap, ImageView imageView);
	}

	/// <summary>Sets the bitmap into the ImageView as it is (the loader's default displayer).</summary>
	public partial class SimpleBitmapDisplayer : Java.Lang.Object, IBitmapDisplayer
	{
		public void Display(Bitmap bitmap, ImageView imageView) => imageView.SetImageBitmap(bitmap);
	}
}

namespace UniversalImageLoader.Core
{
	/// <summary>The loader under the namespace of the component's older binding.</summary>
	public partial class ImageLoader : Com.Nostra13.Universalimageloader.Core.ImageLoader
	{
		ImageLoader()
		{
		}

		public static new Com.Nostra13.Universalimageloader.Core.ImageLoader Instance => Com.Nostra13.Universalimageloader.Core.ImageLoader.Instance;
	}
}
