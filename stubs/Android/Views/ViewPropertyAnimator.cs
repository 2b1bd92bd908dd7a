// Stand-in for Android.Views.ViewPropertyAnimator (Xamarin.Android): View.Animate's animator; it animates nothing.
namespace Android.Views
{
	public partial class ViewPropertyAnimator : Java.Lang.Object
	{
		internal ViewPropertyAnimator(View view)
		{
			View = view;
		}

		internal View View { get; }
	}
}
