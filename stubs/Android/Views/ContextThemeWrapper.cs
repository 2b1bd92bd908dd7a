// Stand-in for Android.Views.ContextThemeWrapper (Xamarin.Android).
namespace Android.Views
{
	public partial class ContextThemeWrapper : Android.Content.ContextWrapper
	{
	}
}
