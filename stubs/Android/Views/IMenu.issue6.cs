// Stand-in for Android.Views.IMenu and IMenuItem (Xamarin.Android): the types of the options-menu
// callbacks, until the view stand-in brings them.
namespace Android.Views
{
	public partial interface IMenu : Android.Runtime.IJavaObject
	{
	}

	public partial interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
	}
}
