// Stand-in for Android.Widget's adapter interfaces, BaseAdapter, BaseAdapter<T> and ArrayAdapter (Xamarin.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
	public partial interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public partial interface IListAdapter : IAdapter
	{
	}

	public partial interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		protected BaseAdapter()
		{
		}

		/// <summary>The adapter views showing this adapter refresh on NotifyDataSetChanged.</summary>
		internal event Action DataSetChanged;

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

		public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
	}

	public abstract partial class BaseAdapter<T> : BaseAdapter
	{
		protected BaseAdapter()
		{
		}

		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) => ItemObject.Of(this[position]);
	}

	/// <summary>Part of the Android stand-in: a .NET item handed out as a Java object (as Xamarin wraps one).</summary>
	public sealed partial class ItemObject : Java.Lang.Object
	{
		ItemObject(object instance)
		{
			Instance = instance;
		}

		public object Instance { get; }
		internal static Java.Lang.Object Of(object item) => item as Java.Lang.Object ?? (item == null ? null : new ItemObject(item));

		public override string ToString() => Instance?.ToString();
	}

	public partial class ArrayAdapter<T> : BaseAdapter<T>
	{
		readonly List<T> items;
		readonly int resource, textViewId;
		int dropDownResource;

		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects)
		{
		}

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			Context = context;
			this.resource = dropDownResource = resource;
			textViewId = textViewResourceId;
			items = objects as List<T> ?? objects.ToList();
		}

		public Context Context { get; }
		public override int Count => items.Count;

		public override T this[int position] => items[position];

		public override long GetItemId(int position) => position;

		public void SetDropDownViewResource(int resource) => dropDownResource = resource;

		public override View GetView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, resource);

		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, dropDownResource);

		View Bind(int position, View convertView, ViewGroup parent, int layout)
		{
			var view = convertView ?? LayoutInflater.From(Context).Inflate(layout, parent, false);
			var text = textViewId == 0 ? view as TextView : view.FindViewById<TextView>(textViewId);
			// A missing text view and a non-TextView both throw InvalidOperationException here.
			// Android throws IllegalStateException when the view is not a TextView, and a
			// RuntimeException when the id is not found.
			if (text == null)
				throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			text.Text = items[position]?.ToString();
			return view;
		}
	}

	public partial class ArrayAdapter : ArrayAdapter<Java.Lang.Object>
	{
		public ArrayAdapter(Context context, int textViewResourceId, IList<Java.Lang.Object> objects) : base(context, textViewResourceId, objects)
		{
		}

		/// <summary>An adapter over a string-array resource.</summary>
		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
			=> new ArrayAdapter(context, textViewResId, AppResources.GetStringArray(textArrayResId).Select(s => (Java.Lang.Object)new ItemText(s)).ToList());

		sealed class ItemText : Java.Lang.Object
		{
			readonly string text;

			public ItemText(string text) => this.text = text;

			public override string ToString() => text;
		}
	}
}
