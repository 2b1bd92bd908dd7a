// Stand-in for Android.Content.Context.ObtainStyledAttributes (Xamarin.Android): the layout's values of a styleable.
using Android.Content.Res;
using Android.Util;

namespace Android.Content
{
	public abstract partial class Context
	{
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => TypedArray.Obtain(set, attrs);
	}
}
