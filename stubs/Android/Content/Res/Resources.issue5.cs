// Stand-in for Android.Content.Res.Resources (Xamarin.Android): strings from the app's resource
// table and the display metrics.
namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		static readonly Resources system = new Resources();

		public static Resources System => system;

		public virtual string GetString(int id) => AppResources.GetString(id);

		public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}
}
