// Stand-in for Android.Widget.AdapterView (Xamarin.Android): the host's tap and swipe on an item, which a list
// of a component (SwipeListView) may take its own way.
namespace Android.Widget
{
	public abstract partial class AdapterView
	{
		/// <summary>Host-facing: the user taps the item at a position (ItemClick here).</summary>
		public virtual bool TapItem(int position) => PerformItemClick(position);

		/// <summary>Host-facing: the user swipes the item at a position; false when the list takes no swipes.</summary>
		public virtual bool SwipeItem(int position, bool toRight) => false;
	}
}
