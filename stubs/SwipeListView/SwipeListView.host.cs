// Stand-in for the FortySevenDeg SwipeListView component: the host's tap on an item is a tap on its front view,
// its swipe opens the item.
namespace FortySevenDeg.SwipeListView
{
	public partial class SwipeListView
	{
		public override bool TapItem(int position)
		{
			TapFrontView(position);
			return true;
		}

		public override bool SwipeItem(int position, bool toRight)
		{
			SwipeOpenByUser(position, toRight);
			return true;
		}
	}
}
