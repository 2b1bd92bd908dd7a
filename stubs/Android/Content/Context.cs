// Stand-in for Android.Content.Context and ContextWrapper (Xamarin.Android).
namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object
	{
	}

	public partial class ContextWrapper : Context
	{
	}
}
