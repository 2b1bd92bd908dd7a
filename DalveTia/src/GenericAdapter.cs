using Android.App;
using Android.Widget;
using System.Collections.Generic;
using Android.Views;

namespace DalveTia
{
	/// <summary>
	/// Generic adapter which holds items of type GenericTableItem and puts them into the screeen
	/// </summary>
	public class GenericAdapter : BaseAdapter<GenericTableItem>
	{
		/// <summary>
		/// The generic table items that are passed to this generic adapter
		/// </summary>
		List<GenericTableItem> items;
		/// <summary>
		/// The activity that this adapter belongs to
		/// </summary>
		Activity context;
		/// <summary>
		/// Constructor that accepts the activity and the list of items.
		/// </summary>
		public GenericAdapter (Activity context, List<GenericTableItem> items) : base ()
		{
			// The list is kept by reference, so changes made by the caller show on the next redraw
			// once the adapter is notified.
			this.context = context;
			this.items = items;
		}
		/// <summary>
		/// Gets item id based on it's position
		/// </summary>
		/// <returns>item's id</returns>
		/// <param name="position">item's position</param>
		public override long GetItemId (int position)
		{
			// The position doubles as the id, so ids are not stable across inserts or removals.
			return position;
		}
		/// <summary>
		/// Gets the <see cref="DalveTia.GenericAdapter"/> with the specified position.
		/// </summary>
		/// <value>item by it's position</value>
		public override GenericTableItem this[int position] {  
			get { return items[position]; }
		}
		/// <summary>
		/// Gets the <see cref="DalveTia.GenericAdapter"/> count.
		/// </summary>
		/// <value>total items</value>
		public override int Count {
			get { return items.Count; }
		}
		/// <summary>
		/// Gets the view of the item at the specified position.
		/// </summary>
		/// <returns>the item view</returns>
		/// <param name="position">position of the item.</param>
		/// <param name="convertView">the item's previous view.</param>
		/// <param name="parent">the item's parent view.</param>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			//inflating the items
			GenericTableItem item = items[position];
			View view = convertView;
			// Recycled rows keep their old heading and image until the two lines below overwrite
			// them, so every field must be set on each call.
			if (view == null) // no view to re-use, create new 
			{
				// Inflating with a null parent means layout parameters from the template's root
				// are not applied.
				view = context.LayoutInflater.Inflate (DalveTia.Resource.Layout.GenericItemTemplate, null);
			}
			//setting the headings and the images
			view.FindViewById<TextView>(DalveTia.Resource.Id.txtHeading).Text = item.Heading;
			HelperMethods.DisplayImage(item.ImageResource, DalveTia.Resource.Id.imgIcon, view,false);
			return view;
		}
	}
}
