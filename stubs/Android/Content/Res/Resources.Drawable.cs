// Stand-in for Android.Content.Res.Resources.GetDrawable (Xamarin.Android): drawables are names only; a colour
// resource gives a ColorDrawable of its colour.
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
	public partial class Resources
	{
		public Drawable GetDrawable(int id)
			=> AppResources.NameOf(id).Type == "color" ? new ColorDrawable(new Graphics.Color(AppResources.GetColor(id))) : new ResourceDrawable(id);
	}
}
