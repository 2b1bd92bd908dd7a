/*
 * Relays tracker events from the Obbetec BLE library to whichever activity created the callback
 * object. Each constructor fills only one activity field. Each notification checks the fields in a
 * fixed order (settings, peripherals, create account) and calls the first one that is set, so a
 * callback serves one screen for its whole life. Both classes derive from Java.Lang.Object so the
 * Java side of the library can hold them and call back into them.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Android.App;
using Android.Widget;
using DalveTia.Activities;

namespace DalveTia.Bluetooth
{
    public class PivotalTrackerIdentifierWriteCallback : Java.Lang.Object, Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback
    {
        #region Attributes - private

        private SettingsActivity replaceBandSetting;
        private PeripheralsActivity peripheralsActivity;
		private CreateAccountActivity createAccountActivity;

		#endregion

		#region Constructors

		public PivotalTrackerIdentifierWriteCallback(SettingsActivity context) {
            this.replaceBandSetting = context;
		}

		public PivotalTrackerIdentifierWriteCallback(PeripheralsActivity context) {
			this.peripheralsActivity = context;
		}

		public PivotalTrackerIdentifierWriteCallback(CreateAccountActivity context) {
			this.createAccountActivity = context;
		}

		#endregion

		#region PivotalTrackerIdentifierWriteCallback implementation

		/// <summary>
		/// Explicit interface implementation, so it is reached only through the library interface.
		/// The raw identifier bytes are turned into a string with HelperMethods.ByteArrayToString
		/// before they are handed on.
		/// </summary>
		void Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback.NotifyIdentifierFound(string deviceIdentifier, byte[] identifier) 
		{
			// If no field is set, every branch is skipped and the event is dropped.
			if (this.replaceBandSetting != null)
				this.replaceBandSetting.FoundDevice(deviceIdentifier, HelperMethods.ByteArrayToString(identifier));
			else if (this.peripheralsActivity != null)
				this.peripheralsActivity.FoundDevice(deviceIdentifier, HelperMethods.ByteArrayToString(identifier));
			else if(this.createAccountActivity != null) {
				this.createAccountActivity.FoundBandDevice (deviceIdentifier, HelperMethods.ByteArrayToString(identifier));
			}
		}

		public void NotifySettingsCompleted() 
		{
			if (this.replaceBandSetting != null)
				this.replaceBandSetting.WriteDoneAction();
			else if (this.peripheralsActivity != null)
				this.peripheralsActivity.WriteDoneAction();
			else if (this.createAccountActivity != null) {
				this.createAccountActivity.WriteBandDoneAction ();
			}
		}

		public void NotifySettingsFailed ()
		{
			if(this.replaceBandSetting != null)
				this.replaceBandSetting.WriteFailed();
			else if (this.peripheralsActivity != null)
				this.peripheralsActivity.WriteFailed();
			else if (this.createAccountActivity != null) {
				this.createAccountActivity.WriteBandFailed ();
			}
		}

		public void ScanTimedOut ()
		{
			if (this.replaceBandSetting != null)
				this.replaceBandSetting.ScanBandTimedOut();
			else if (this.peripheralsActivity != null)
				this.peripheralsActivity.ScanBandTimedOut();
			else if (this.createAccountActivity != null) {
				this.createAccountActivity.ScanBandTimedOut ();
			}

		}

		#endregion
	}

	/// <summary>
	/// Receives results of settings writes. The flag is set only by the MainScreenActivity
	/// constructor. In every other case parent is cast back to SettingsActivity, which is the only
	/// other way to build this object.
	/// </summary>
	class TrackerSettingsCallbackTime : Java.Lang.Object, Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback
	{
		private Activity parent;
		private bool isMainScreenActivity = false;
		public TrackerSettingsCallbackTime (SettingsActivity context)
		{
			this.parent = context;
		}

		public TrackerSettingsCallbackTime (MainScreenActivity context)
		{
			this.isMainScreenActivity = true;
			this.parent = context;
		}

		public void NotifySettingsCompleted ()
		{
			// The main-screen branch is deliberately empty; only the settings screen reacts to
			// completion.
			if (this.isMainScreenActivity) {
				
			} else {
				((SettingsActivity) parent).WriteDoneAction ();
			}

		}

		public void NotifySettingsFailed ()
		{
			if (this.isMainScreenActivity) {
				
			} else {
				((SettingsActivity) parent).WriteFailed ();
			}
		}

		/// <summary>
		/// For the main screen, a timeout is ignored, as completion and failure are.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (this.isMainScreenActivity) {
				
			} else {
				((SettingsActivity)parent).ScanBandTimedOut ();
			}
		}

	}
}
