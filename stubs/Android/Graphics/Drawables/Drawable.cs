// Stand-in for Android.Graphics.Drawables (Xamarin.Android): drawables are names only (DESIGN.md).
namespace Android.Graphics.Drawables
{
	public abstract partial class Drawable : Java.Lang.Object
	{
		/// <summary>What the drawable shows, for the host's screen text (a resource name, a colour, "bitmap WxH").</summary>
		public abstract string Describe();

		public override string ToString() => Describe();
	}

	public partial class ColorDrawable : Drawable
	{
		public ColorDrawable()
		{
		}

		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
		public override string Describe() => Color.ToString();
	}

	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Content.Res.Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
		public override string Describe() => Bitmap == null ? "bitmap" : $"bitmap {Bitmap.Width}x{Bitmap.Height}";
	}

	/// <summary>Part of the Android stand-in (no Android class): a drawable resource, named by its id or XML reference.</summary>
	public partial class ResourceDrawable : Drawable
	{
		public ResourceDrawable(int resourceId)
		{
			ResourceId = resourceId;
		}

		public ResourceDrawable(string reference)
		{
			Reference = reference;
		}

		public int ResourceId { get; }
		public string Reference { get; }

		public override string Describe()
		{
			if (Reference != null)
				return Reference;
			try {
				var (type, name) = Content.Res.AppResources.NameOf(ResourceId);
				return "@" + type + "/" + name;
			} catch (System.Exception) {
				return "#" + ResourceId;
			}
		}
	}
}
