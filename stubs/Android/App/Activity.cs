// Stand-in for Android.App.Activity, Application and Service (Xamarin.Android).
namespace Android.App
{
	public partial class Activity : Android.Views.ContextThemeWrapper
	{
	}

	public partial class Application : Android.Content.ContextWrapper
	{
	}

	public abstract partial class Service : Android.Content.ContextWrapper
	{
	}
}
