// Stand-in for Android.Graphics.Color (Xamarin.Android): the constructor Resources.GetColor calls.
namespace Android.Graphics
{
	public partial struct Color
	{
		readonly int argb;

		public Color (int argb)
		{
			this.argb = argb;
		}
	}
}
