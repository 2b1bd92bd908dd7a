// Stand-in for Android.App.Activity's views (Xamarin.Android): the content view lives in the activity's Window.
using Android.Views;

namespace Android.App
{
	public partial class Activity
	{
		Window window;

		public Window Window => window ??= new Window(this);

		public virtual void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);

		public virtual void SetContentView(View view) => Window.SetContentView(view);

		/// <summary>A view of the content, or of the action bar's custom view.</summary>
		public View FindViewById(int id) => Window.FindViewById(id) ?? FindInActionBar(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public LayoutInflater LayoutInflater => LayoutInflater.From(this);

		public MenuInflater MenuInflater => new MenuInflater(this);
	}
}
