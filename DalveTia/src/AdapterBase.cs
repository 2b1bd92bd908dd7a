/*
 * Generic list adapters that serve items from an IList held by the adapter. The base class answers
 * count, indexer and item id from that list, and the concrete subclass builds each row by reusing
 * or inflating the given layout and writing the item's ToString text into it.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.App;

namespace DalveTia {
	public abstract class GenericAdapterBase<T> : BaseAdapter<T>{
		protected Activity context = null;		
		protected int resource;
		protected IList<T> items;
		
		public GenericAdapterBase(Activity context, int resource, IList<T> items){
			this.context = context;	
			this.items = items;	
			this.resource = resource;
		}
		
		public IList<T> Items {
			get { return items; }
		}
		
		/// <summary>
		/// The id is just the row index, so it names a position rather than a particular item.
		/// </summary>
		public override long GetItemId(int position){
			return position;
		}
		
		public override T this[int position] {  
			get { return items[position]; }
		}
		
		public override int Count {
			get { return items.Count; }
		}
	}
	
	public class GenericObjectAdapter<T> : GenericAdapterBase<T> {
		
		public GenericObjectAdapter(Activity context, int resource, IList<T> items) : base (context, resource, items){
		}
		
		public override View GetView(int position, View convertView, ViewGroup parent) {
			// A recycled row is reused as is; a fresh one is inflated with no parent view.
			View view = convertView ?? context.LayoutInflater.Inflate(resource, null);
			// The layout resource must contain a TextView with the platform id text1, otherwise
			// the lookup returns nothing and setting its text fails.
			TextView text = view.FindViewById<TextView>(Android.Resource.Id.Text1);
			text.Text = items[position].ToString();
			return view;
		}
	}
}
