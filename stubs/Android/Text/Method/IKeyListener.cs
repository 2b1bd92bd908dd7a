// Stand-in for Android.Text.Method.IKeyListener (Xamarin.Android): the key listener of an editor (null: not editable).
using Android.Runtime;

namespace Android.Text.Method
{
	public partial interface IKeyListener : IJavaObject
	{
	}
}
