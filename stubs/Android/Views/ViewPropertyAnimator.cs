// Stand-in for Android.Views.ViewPropertyAnimator (Xamarin.Android): the target values are set at once.
namespace Android.Views
{
	public partial class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view;

		internal ViewPropertyAnimator(View view)
		{
			this.view = view;
		}

		public ViewPropertyAnimator Alpha(float value)
		{
			view.Alpha = value;
			return this;
		}

		public ViewPropertyAnimator TranslationY(float value)
		{
			view.TranslationY = value;
			return this;
		}

		public ViewPropertyAnimator SetDuration(long duration) => this;

		public void Start()
		{
		}
	}
}
