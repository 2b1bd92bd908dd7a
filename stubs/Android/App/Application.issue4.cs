// Stand-in for Android.App.Application's static Context (Xamarin.Android): the application's context (issue 4's part).
namespace Android.App
{
	public partial class Application
	{
		private static Android.Content.Context context;

		public static Android.Content.Context Context {
			get { return context ?? (context = new Application()); }
		}
	}
}
