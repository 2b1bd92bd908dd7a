// Stand-in for Android.App.Application.Context (Xamarin.Android): the application's context.
namespace Android.App
{
	public partial class Application
	{
		static Android.Content.Context context;

		public static Android.Content.Context Context
		{
			get { return context ?? (context = new Application()); }
			internal set { context = value; }
		}
	}
}
