/*
 * Adapts three tracker-library callback interfaces to activity methods. TrackerIdentifierCallback
 * and TrackerSettingsCallback each forward to one PeripheralsActivity. A found identifier becomes
 * a SystemIdFoundEvent call, and the settings outcomes become WriteDoneAction, WriteFailed and
 * ScanBandTimedOut. TrackerIdentifierCallbackMain can be built for any of several activities; each
 * constructor fills only its own field, and NotifyIdentifierFound sends the found device to
 * whichever field is set. Identifier bytes are turned into text with
 * PeripheralsActivity.ByteArrayToString before being passed on.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DalveTia;
using Com.Obbetec.Android.Ble;

namespace DalveTia
{
    public class TrackerIdentifierCallback : Java.Lang.Object, IPivotalTrackerIdentifierCallback
    {
        private PeripheralsActivity parent;

        /// <summary>
        /// initializes a new instance of <see cref="TrackerIdentifierCallback"/>
        /// </summary>
        /// <param name="parentActivity">the <see cref="PeripheralsActivity"/> that initialized this.</param>
        public TrackerIdentifierCallback(PeripheralsActivity parentActivity)
        {
            this.parent = parentActivity;
        }

        #region IPivotalTrackerIdentifierCallback implementation
        public void NotifyIdentifierFound(string p0, byte[] p1)
        {
            // The converted identifier goes first and the name p0 second, the reverse of the order
            // the callback receives them.
            this.parent.SystemIdFoundEvent(PeripheralsActivity.ByteArrayToString(p1), p0);
        }
        #endregion
    }

    public class TrackerSettingsCallback : Java.Lang.Object, IPivotalTrackerSettingsCallback
    {
        private PeripheralsActivity parent;

        /// <summary>
        /// initializes a new instance of <see cref="TrackerSettingsCallback"/>
        /// </summary>
        /// <param name="parentActivity">the <see cref="PeripheralsActivity"/> that initialized this.</param>
        public TrackerSettingsCallback(PeripheralsActivity parentActivity)
        {
            this.parent = parentActivity;
        }

        #region IPivotalTrackerSettingsCallback implementation
        public void NotifySettingsCompleted()
        {
            this.parent.WriteDoneAction();
        }

        public void NotifySettingsFailed()
        {
            this.parent.WriteFailed();
        }

        public void ScanTimedOut()
        {
            this.parent.ScanBandTimedOut();
        }
        #endregion
    }

    public class TrackerIdentifierCallbackMain : Java.Lang.Object, IPivotalTrackerIdentifierCallback
    {
        MainScreenActivity parent;
		SupportRequestActivity parentSupport;
		ReplaceBandActivity replaceBand;
		SettingsActivity replaceBandSetting;
		PeripheralsActivity peripheralsActivity;
		LifeTrackerActivity lifeTrackerActivity;
		Android.App.Activity mActivity;
		
		public bool isSearchForOtherBands;
		
		public TrackerIdentifierCallbackMain (MainScreenActivity context)
		{
			this.parent = context;
		}
		
		public TrackerIdentifierCallbackMain (SupportRequestActivity context)
		{
			this.parentSupport = context;
		}

		public TrackerIdentifierCallbackMain (ReplaceBandActivity context, bool isReplaceBand = true)
		{
			this.replaceBand = context;
		}

		public TrackerIdentifierCallbackMain (SettingsActivity context)
		{
			this.replaceBandSetting = context;
		}

		public TrackerIdentifierCallbackMain (LifeTrackerActivity context)
		{
			this.lifeTrackerActivity = context;
		}

		public TrackerIdentifierCallbackMain (PeripheralsActivity context)
		{
			this.peripheralsActivity = context;
		}

        /// <summary>
        /// Which constructor runs is fixed at compile time by the argument's static type; this
        /// overload is chosen only when no more specific overload matches, such as for an argument
        /// typed as Activity.
        /// </summary>
        public TrackerIdentifierCallbackMain(Android.App.Activity context)
        {
            this.mActivity = context;
        }

        #region IPivotalTrackerIdentifierCallback implementation


        /// <summary>
        /// Explicit implementation, reachable only through the interface. Because each instance has
        /// a single field set, at most one branch runs, and an instance built for
        /// MainScreenActivity forwards nothing.
        /// </summary>
        void IPivotalTrackerIdentifierCallback.NotifyIdentifierFound(string p0, byte[] p1)
        {
			if (parent != null) {
				
			} else if (parentSupport != null) {
				parentSupport.FoundDevice (p0, PeripheralsActivity.ByteArrayToString (p1));
			} else if (replaceBand != null) {
				replaceBand.FoundDevice (p0, PeripheralsActivity.ByteArrayToString (p1));
			} else if (replaceBandSetting != null) {
				replaceBandSetting.FoundDevice (p0, PeripheralsActivity.ByteArrayToString (p1));
            } else if (mActivity != null){
                // The generic-activity case goes to the static SyncBandHelper rather than to the
                // activity itself.
                SyncBandHelper.FoundDevice(p0, PeripheralsActivity.ByteArrayToString(p1));
            } else if (peripheralsActivity != null){
				peripheralsActivity.FoundDevice (p0, PeripheralsActivity.ByteArrayToString (p1));
			}
        }

        #endregion
    }
}
