// Stand-in for Android.Resource (Xamarin.Android): the platform's resource ids the app uses.
namespace Android
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int IcDialogAlert = 17301543;
		}
	}
}
