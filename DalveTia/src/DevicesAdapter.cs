/*
 * Lists DbDevice items in a two-line row, showing the device number above and "Band" or "Other"
 * below, both centred. The type label comes from comparing DeviceTypeId with DeviceType.Band.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using DalveTia;
using Java.Interop;
using System.Xml.Serialization;
using GalriVel;

namespace DalveTia
{
	public class DevicesAdapter : GenericAdapterBase<DbDevice>
	{
		public DevicesAdapter (Activity context, IList<DbDevice> items) : base(context, Android.Resource.Layout.SimpleListItem2, items)
		{
			
		}

		/// <summary>
		/// Reuses convertView when the list supplies one. Text and gravity are set on every call,
		/// so a recycled row never shows its previous device.
		/// </summary>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView ?? context.LayoutInflater.Inflate (resource, null);
			view.FindViewById<TextView> (Android.Resource.Id.Text1).Text = "Device number: " + items [position].DeviceId.ToString();
			view.FindViewById<TextView> (Android.Resource.Id.Text2).Text = "Device type: " + (items [position].DeviceTypeId == (int)DBEnums.DeviceType.Band ? "Band" : "Other");
			view.FindViewById<TextView> (Android.Resource.Id.Text1).Gravity = Android.Views.GravityFlags.CenterHorizontal; 
			view.FindViewById<TextView> (Android.Resource.Id.Text2).Gravity = Android.Views.GravityFlags.CenterHorizontal; 

			return view;
		}
	}
}
