// Stand-in for Android.Views.InputMethods.ImeAction (Xamarin.Android): the action of an editor's enter key.
namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		Unspecified = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
	}
}
