// Stand-in for Android.App.Activity (Xamarin.Android), only what issue 6b's views need: the action bar's views.
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		internal View FindInActionBar(int id) => null;
	}
}
