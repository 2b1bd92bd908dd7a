/*
 * Sends Google Analytics hits on behalf of an activity. Each method creates a tracker from
 * Global.GaTrackingId, sets the activity's LocalClassName as the screen name, and sends either a
 * screen view or an event. The three event methods differ only in category, action and label. One
 * sends a UX click with a caller-given label. One sends Service-Login with a caller-given action
 * and the e-mail as label. One sends Registration Success with the e-mail as label.
 */
using GalriVel;
using Android.App;
using Android.Content;

namespace DalveTia
{
	public static class GoogleAnalyticsHelper
	{
		public static void SendAppView(Android.App.Activity activity)
		{
			// A new tracker is requested on every call; none is kept between calls.
			var tracker = Android.Gms.Analytics.GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
			tracker.SetScreenName(activity.LocalClassName);
			tracker.Send(new Android.Gms.Analytics.HitBuilders.ScreenViewBuilder().Build());
		}

		public static void SendUXClickEvent(Activity activity, string label)
		{
			var tracker = Android.Gms.Analytics.GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
			tracker.SetScreenName(activity.LocalClassName);
			tracker.Send(new Android.Gms.Analytics.HitBuilders.EventBuilder()
			             .SetCategory("UX")
			             .SetAction("Click")
			             .SetLabel(label)
			             .Build());
		}

		public static void SendUserEmail(Activity activity, string action, string email)
		{
			var tracker = Android.Gms.Analytics.GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
			tracker.SetScreenName(activity.LocalClassName);
			tracker.Send(new Android.Gms.Analytics.HitBuilders.EventBuilder()
			             .SetCategory("Service-Login")
			             .SetAction(action)
			             .SetLabel(email)
			             .Build());
		}

		public static void SendUserRegisteredEmail(Activity activity, string email)
		{
			var tracker = Android.Gms.Analytics.GoogleAnalytics.GetInstance(activity).NewTracker(Global.GaTrackingId);
			tracker.SetScreenName(activity.LocalClassName);
			tracker.Send(new Android.Gms.Analytics.HitBuilders.EventBuilder()
			             .SetCategory("Registration")
			             .SetAction("Success")
			             .SetLabel(email)
			             .Build());
		}
	}
}
