// Stand-in for Android.Widget.AdapterView, AbsListView, ListView, AbsSpinner and Spinner (Xamarin.Android):
// they ask their adapter for the item views they show (when the adapter is set or changes), so the host can tap them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public abstract partial class AdapterView : ViewGroup
	{
		protected internal override string ScreenState => SelectedItemPosition >= 0 ? $"items={Count} selected={SelectedItemPosition}" : $"items={Count}";

		public const int InvalidPosition = -1;
		int selected = InvalidPosition, notified = InvalidPosition;

		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal abstract IAdapter RawAdapter { get; }
		public int Count => RawAdapter?.Count ?? 0;
		/// <summary>
		/// This is always 0 here, since every item gets a view. On Android it is the position of
		/// the first item on screen after scrolling.
		/// </summary>
		public int FirstVisiblePosition => 0;
		public int SelectedItemPosition => selected;
		public Java.Lang.Object SelectedItem => selected >= 0 && selected < Count ? RawAdapter.GetItem(selected) : null;
		public long SelectedItemId => selected >= 0 && selected < Count ? RawAdapter.GetItemId(selected) : long.MinValue;
		public View SelectedView => ItemView(selected);

		/// <summary>The item view the adapter gave for a position (null when not shown).</summary>
		public virtual View ItemView(int position) => position >= 0 && position < ChildCount ? GetChildAt(position) : null;

		/// <summary>Selects a position; ItemSelected follows on the UI thread, as Android's does.</summary>
		public virtual void SetSelection(int position)
		{
			selected = Count == 0 ? InvalidPosition : Math.Clamp(position, 0, Count - 1);
			new Handler(Looper.MainLooper).Post(NotifySelection);
		}

		void NotifySelection()
		{
			if (selected == notified)
				return;
			notified = selected;
			if (selected != InvalidPosition)
				ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, SelectedView, selected, SelectedItemId));
		}

		/// <summary>Host-facing (and Android's): a tap on an item; raises ItemClick.</summary>
		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		/// <summary>Host-facing: a tap on the item at a position; raises ItemClick.</summary>
		public bool PerformItemClick(int position) => PerformItemClick(ItemView(position), position, RawAdapter.GetItemId(position));

		/// <summary>Asks the adapter again for the item views shown.</summary>
		internal virtual void Refresh()
		{
			RemoveAllViews();
			var adapter = RawAdapter;
			if (adapter == null)
				return;
			if (selected >= adapter.Count)
				selected = adapter.Count - 1;
			// Every item gets a fresh view with convertView null. Android asks only for the items
			// on screen and passes recycled views back as convertView.
			for (int i = 0; i < adapter.Count; i++)
				AddView(adapter.GetView(i, null, this));
		}

		internal void AdapterChanged(IAdapter old, IAdapter adapter)
		{
			if (old is BaseAdapter oldBase)
				oldBase.DataSetChanged -= DataSetChanged;
			if (adapter is BaseAdapter newBase)
				newBase.DataSetChanged += DataSetChanged;
			Refresh();
		}

		bool refreshing;

		/// <summary>A change told while the views are being made (from GetView) asks for no second pass at once.</summary>
		void DataSetChanged()
		{
			if (refreshing)
				return;
			refreshing = true;
			try {
				Refresh();
			} finally {
				refreshing = false;
			}
		}

		public partial class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public partial class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		T adapter;

		protected AdapterView(Context context) : base(context)
		{
		}

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public virtual T Adapter
		{
			get => adapter;
			set {
				var old = adapter;
				adapter = value;
				AdapterChanged(old, value);
			}
		}

		internal override IAdapter RawAdapter => adapter;
	}

	public abstract partial class AbsListView : AdapterView<IListAdapter>
	{
		readonly HashSet<int> checkedItems = new HashSet<int>();

		protected AbsListView(Context context) : base(context)
		{
		}

		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// The position is recorded whatever the choice mode is. Android ignores the call when the
		/// list's choice mode is none.
		/// </summary>
		public void SetItemChecked(int position, bool value)
		{
			if (value)
				checkedItems.Add(position);
			else
				checkedItems.Remove(position);
		}
	}

	public partial class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// The value is only stored. Nothing here draws dividers or spaces the items by it.
		/// </summary>
		public int DividerHeight { get; set; }
	}

	public abstract partial class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		protected AbsSpinner(Context context) : base(context)
		{
		}

		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public override ISpinnerAdapter Adapter
		{
			get => base.Adapter;
			set {
				base.Adapter = value;
				SetSelection(value == null || value.Count == 0 ? InvalidPosition : Math.Max(SelectedItemPosition, 0));
			}
		}

		public override void SetSelection(int position)
		{
			base.SetSelection(position);
			Refresh();
		}

		public void SetSelection(int position, bool animate) => SetSelection(position);

		/// <summary>A spinner shows only its selected item.</summary>
		internal override void Refresh()
		{
			RemoveAllViews();
			if (Adapter != null && SelectedItemPosition >= 0 && SelectedItemPosition < Adapter.Count)
				AddView(Adapter.GetView(SelectedItemPosition, null, this));
		}

		public override View ItemView(int position) => position == SelectedItemPosition ? GetChildAt(0) : null;
	}

	public partial class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context)
		{
		}

		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
