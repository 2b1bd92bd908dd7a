/*
 * List adapter showing pending friends as rows with a name, a sub-heading and an image, all taken
 * from AddFriendTableItem. It sets no click handlers, so its rows only display data.
 */
using System.Collections.Generic;

using Android.App;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;

using GalriVel;

using AndroidHUD;

namespace DalveTia
{
	public class PendingFriendAdapter : BaseAdapter<AddFriendTableItem>
	{
		List<AddFriendTableItem> items;
		Activity context;

		public PendingFriendAdapter(Activity context, List<AddFriendTableItem> items) : base()
		{
			this.context = context;
			this.items = items;
		}
		/// <summary>
		/// Ids are row positions, so an item's id changes whenever the list is reordered.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}
		public override AddFriendTableItem this[int position]
		{
			get { return items[position]; }
		}
		public override int Count
		{
			get
			{
				return items.Count;
			}
		}
		/// <summary>
		/// Both text fields are set on every call, so a recycled view never keeps another row's
		/// text.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = items[position];
			View view = convertView;
			if (view == null) // no view to re-use, create new
			{
				view = context.LayoutInflater.Inflate(Resource.Layout.Sub_Pending_Friend_Layout, null);					
			}

			view.FindViewById<TextView>(Resource.Id.textName).Text = item.Heading;
			view.FindViewById<TextView>(Resource.Id.textDesc).Text = item.SubHeading;

			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.Image, view, false);

			return view;

		}
	}
}
