// Stand-in for Android.Views.View (Xamarin.Android): the base of every widget; no rendering, no measuring.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public partial class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
			Attributes = attrs;
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
		{
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>The layout attributes this view was inflated with (null when made in code).</summary>
		internal IAttributeSet Attributes { get; }

		public Context Context { get; }
		public virtual int Id { get; set; }
		public ViewGroup Parent { get; internal set; }
		public Java.Lang.Object Tag { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public float Alpha { get; set; } = 1f;
		public float TranslationY { get; set; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right => Left + Width;
		public int Bottom => Top + Height;
		public Drawable Background { get; set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public Resources Resources => Context.Resources;

		public ViewStates Visibility { get; set; } = ViewStates.Visible;

		/// <summary>No measuring: the size the layout parameters give (0 for match_parent / wrap_content).</summary>
		public int Width => Math.Max(LayoutParameters?.Width ?? 0, 0);
		public int Height => Math.Max(LayoutParameters?.Height ?? 0, 0);

		public View FindViewById(int id) => FindViewTraversal(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

		/// <summary>
		/// A view without an id holds 0 here, while Android uses -1 (NO_ID), and a search for the
		/// no-id value finds nothing.
		/// </summary>
		internal virtual View FindViewTraversal(int id) => id == Id && id != 0 ? this : null;

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public void SetBackgroundResource(int resid)
		{
			Background = new ResourceDrawable(resid);
		}

		public void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		public void GetLocationOnScreen(int[] location)
		{
			// Android adds the offsets of all parents and the window, while this stub reports only
			// the view's own Left and Top.
			location[0] = Left;
			location[1] = Top;
		}

		public void ScrollTo(int x, int y)
		{
			int oldX = ScrollX, oldY = ScrollY;
			ScrollX = x;
			ScrollY = y;
			if (oldX != x || oldY != y)
				OnScrollChanged(x, y, oldX, oldY);
		}

		public void BringToFront()
		{
			var parent = Parent;
			if (parent == null)
				return;
			parent.RemoveView(this);
			parent.AddView(this);
		}

		/// <summary>
		/// This is empty in the stub, unlike Android, where it schedules a redraw.
		/// </summary>
		public void Invalidate()
		{
		}

		public void PostInvalidate()
		{
		}

		/// <summary>
		/// This is empty in the stub, unlike Android, where it schedules a new layout pass.
		/// </summary>
		public void RequestLayout()
		{
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}

		/// <summary>Host-facing: gives the view its size, as a layout pass would (calls OnSizeChanged).</summary>
		public void SetSize(int w, int h)
		{
			int oldw = Width, oldh = Height;
			LayoutParameters ??= new ViewGroup.LayoutParams(w, h);
			LayoutParameters.Width = w;
			LayoutParameters.Height = h;
			OnSizeChanged(w, h, oldw, oldh);
		}

		/// <summary>Host-facing: draws the view once on a canvas that ignores the drawing.</summary>
		public void Draw(Canvas canvas) => OnDraw(canvas);
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}
}
