// Stand-in for Android.Views.View (Xamarin.Android): whether a touch handler listens, for the host shell's tap.
namespace Android.Views
{
	public partial class View
	{
		/// <summary>True when something listens to Touch (a tap then goes through DispatchTouchEvent).</summary>
		internal bool HasTouchHandler => Touch != null;
	}
}
