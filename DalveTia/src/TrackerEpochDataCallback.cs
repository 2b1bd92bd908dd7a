/*
 * Receives epoch-data notifications from the tracker library on behalf of the main screen
 * activity, whose reference it keeps. All four notification methods are explicit interface
 * implementations, so they are reachable only through IPivotalTrackerEpochDataCallback. On
 * completion the received data arrives as a jagged byte array, one element per entry.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Obbetec.Android.Ble;
using System.Collections.Generic;

namespace DalveTia
{
    #region EpochDataCallback

    public class TrackerEpochDataCallback : Java.Lang.Object, IPivotalTrackerEpochDataCallback
    {
        MainScreenActivity parent;

        public TrackerEpochDataCallback(MainScreenActivity context)
        {
            this.parent = context;
        }

        #region IPivotalTrackerEpochDataCallback implementation
        void IPivotalTrackerEpochDataCallback.NotifyReadingEpochDataCompleted(byte[][] p0)
        {
            List<byte[]> epochDataList = new List<byte[]>();

            // Each element is added by reference; the byte contents themselves are not copied.
            foreach (var entry in p0)
            {
                epochDataList.Add(entry);
            }
        }

        void IPivotalTrackerEpochDataCallback.NotifyReadingEpochDataFail(int status)
        {
        }
            
        void IPivotalTrackerEpochDataCallback.ScanTimedOut()
        {
        }

        void IPivotalTrackerEpochDataCallback.SwitchLoaders()
        {
        }
        #endregion
    }

    #endregion

}
