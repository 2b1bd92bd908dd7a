// Stand-in for Android.Content.Res.Resources and Context.Resources (Xamarin.Android), only what issue 6b's views need.
namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		public string GetString(int id) => AppResources.GetString(id);
	}
}

namespace Android.Content
{
	public abstract partial class Context
	{
		public virtual Res.Resources Resources => new Res.Resources();
	}
}
