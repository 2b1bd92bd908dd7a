// Stand-in for Android.Views.ViewGroup and its LayoutParams (Xamarin.Android): a view that holds child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public abstract partial class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public int IndexOfChild(View child) => children.IndexOf(child);

		public virtual void AddView(View child) => AddView(child, -1);

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			// An index above the child count appends here. Android appends only for a negative
			// index and throws IndexOutOfBoundsException for one above the count.
			if (index < 0 || index > children.Count)
				children.Add(child);
			else
				children.Insert(index, child);
		}

		public virtual void AddView(View child, LayoutParams lp)
		{
			child.LayoutParameters = lp;
			AddView(child);
		}

		public virtual void AddView(View child, int index, LayoutParams lp)
		{
			child.LayoutParameters = lp;
			AddView(child, index);
		}

		public virtual void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));

		public virtual void RemoveView(View child)
		{
			if (children.Remove(child))
				child.Parent = null;
		}

		public virtual void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

		public virtual void RemoveAllViews()
		{
			foreach (var c in children)
				c.Parent = null;
			children.Clear();
		}

		internal override View FindViewTraversal(int id)
		{
			if (id == Id && id != 0)
				return this;
			foreach (var c in children.ToArray()) {
				var v = c.FindViewTraversal(id);
				if (v != null)
					return v;
			}
			return null;
		}

		/// <summary>The children the screen shows (the dump walks these).</summary>
		internal virtual IEnumerable<View> ShownChildren => children.ToArray();

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
			{
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source) : base(source)
			{
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
