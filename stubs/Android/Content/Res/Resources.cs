// Stand-in for Android.Content.Res.Resources (Xamarin.Android): values from the app's resource table.
using Android.Util;

namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		internal static readonly Resources System = new Resources ();

		public DisplayMetrics DisplayMetrics => DisplayMetrics.Screen;

		public string GetString (int id) => AppResources.GetString (id);

		public Android.Graphics.Color GetColor (int id) => new Android.Graphics.Color (AppResources.GetColor (id));

		public float GetDimension (int id) => AppResources.GetDimension (id);

		public string[] GetStringArray (int id) => AppResources.GetStringArray (id);

		/// <summary>
		/// defPackage is ignored here, unlike Android, which looks the name up in that package.
		/// </summary>
		public int GetIdentifier (string name, string defType, string defPackage) => AppResources.IdOf (defType, name);
	}
}
