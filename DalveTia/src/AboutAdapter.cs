/*
 * Supplies the seven pages of the about walkthrough to a ViewPager, creating a new fragment for
 * each requested position; Count fixes the page range at 0 to 6.
 */
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace DalveTia
{
	public class AboutAdapter : FragmentPagerAdapter
	{
		Context mContext;

		public AboutAdapter (Context context, FragmentManager fm) : base (fm)
		{
			mContext = context;
		}

		public override int Count
		{
			get { return 7; }
		}

		public override Android.Support.V4.App.Fragment GetItem (int position)
		{
			switch (position) {
			case 0:
				return new AboutFragment1();
			case 1:
				return new AboutFragment2();
			case 2:
				return new AboutFragment3();
			case 3:
				return new AboutFragment4();
			case 4:
				return new AboutFragment5 ();
			case 5:
				return new AboutFragment6();
			// Any position past 5 falls through to the seventh page.
			default:
				return new AboutFragment7();
			}
		}
	}
}
