// Stand-in for Android.App.Activity's view members (Xamarin.Android) that the fragment host calls,
// until the view stand-in brings them.
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		internal View ContentView;

		public LayoutInflater LayoutInflater => LayoutInflater.From (this);

		public View FindViewById (int id) => ContentView?.FindViewById (id) ?? FindInActionBar (id);
	}
}
