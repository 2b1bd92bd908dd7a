// Stand-in for Android.App.Application's members (Xamarin.Android): the app's global context.
namespace Android.App
{
	public partial class Application
	{
		/// <summary>The application object of the running app (made by Host.Load).</summary>
		public static Android.Content.Context Context => Host.Application;

		public virtual void OnCreate ()
		{
		}
	}
}
