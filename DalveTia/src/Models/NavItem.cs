using Android.App;
using Android.Content;

namespace DalveTia.Models
{
	/// <summary>
	/// Item for custom Navigational Drawer
	/// </summary>
	public class NavItem
	{
		public string mTitle;
		public int mIcon;

        /// <summary>
        /// The icon is an Android resource id.
        /// </summary>
        public NavItem(string title, int icon)
		{
			mTitle = title;
			mIcon = icon;
		}
	}
}
