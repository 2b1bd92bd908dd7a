/*
 * An activity that finishes inside its own OnCreate, so launching it shows nothing and leaves no
 * screen behind.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

namespace DalveTia
{
	[Activity(Label = "NotificationsHelperActivity")]	
	public class NotificationsHelperActivity : Activity
	{		
		public NotificationsHelperActivity()
		{
		}
		
		protected override void OnCreate(Bundle bundle ) {
			base.OnCreate(bundle);
			this.Finish();
		}
	}	
}
