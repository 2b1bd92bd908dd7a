// Stand-in for the FortySevenDeg SwipeListView component: a ListView whose items the host can swipe open (to the left
// or right) and tap; CloseAnimate / CloseOpenedItems close them again.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace FortySevenDeg.SwipeListView
{
	public partial class SwipeListView : ListView
	{
		public const int SwipeActionReveal = 0;
		public const int SwipeActionDismiss = 1;
		public const int SwipeActionChoice = 2;
		public const int SwipeActionNone = 3;

		readonly Dictionary<int, bool> opened = new Dictionary<int, bool>();

		public SwipeListView(Context context) : base(context)
		{
		}

		public SwipeListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<SwipeListViewOpenedEventArgs> ItemOpened;
		public event EventHandler<SwipeListViewOpenStartedEventArgs> ItemOpenStarted;
		public event EventHandler<SwipeListViewCloseStartedEventArgs> ItemCloseStarted;
		public event EventHandler<SwipeListViewClosedEventArgs> ItemClosed;
		public event EventHandler<SwipeListViewMovedEventArgs> Moved;
		public event EventHandler<SwipeListViewClickedEventArgs> FrontViewClicked;

		public int SwipeActionLeft { get; set; } = SwipeActionReveal;
		public int SwipeActionRight { get; set; } = SwipeActionReveal;
		public long AnimationTime { get; private set; }

		public void SetAnimationTime(long animationTime) => AnimationTime = animationTime;

		public bool IsOpened(int position) => opened.ContainsKey(position);

		/// <summary>Host-facing: the user swipes an item open, to the right or to the left.</summary>
		public void SwipeOpenByUser(int position, bool toRight)
		{
			ItemOpenStarted?.Invoke(this, new SwipeListViewOpenStartedEventArgs(position, toRight ? SwipeActionRight : SwipeActionLeft, toRight));
			Moved?.Invoke(this, new SwipeListViewMovedEventArgs(position, toRight ? 1f : -1f));
			opened[position] = toRight;
			ItemOpened?.Invoke(this, new SwipeListViewOpenedEventArgs(position, toRight));
		}

		/// <summary>Host-facing: the user taps the front of an item; raises FrontViewClicked.</summary>
		public void TapFrontView(int position)
		{
			FrontViewClicked?.Invoke(this, new SwipeListViewClickedEventArgs(position));
		}

		/// <summary>
		/// No animation runs in this stub: close-started and closed are raised at once, and
		/// AnimationTime is stored but never read. The library's closeAnimate slides the front view
		/// back over the animation time and reports the close when that ends.
		/// </summary>
		public void CloseAnimate(int position)
		{
			bool right = opened.TryGetValue(position, out bool r) && r;
			ItemCloseStarted?.Invoke(this, new SwipeListViewCloseStartedEventArgs(position, right));
			if (opened.Remove(position))
				ItemClosed?.Invoke(this, new SwipeListViewClosedEventArgs(position, right));
		}

		public void CloseOpenedItems()
		{
			foreach (int position in opened.Keys.ToList())
				CloseAnimate(position);
		}

		protected override string ScreenState
			=> opened.Count == 0 ? base.ScreenState : base.ScreenState + " opened=" + string.Join(",", opened.Keys.OrderBy(p => p));
	}

	public partial class SwipeListViewOpenedEventArgs : EventArgs
	{
		public SwipeListViewOpenedEventArgs(int position, bool toRight)
		{
			Position = position;
			ToRight = toRight;
		}

		public int Position { get; }
		public bool ToRight { get; }
	}

	public partial class SwipeListViewOpenStartedEventArgs : EventArgs
	{
		public SwipeListViewOpenStartedEventArgs(int position, int action, bool right)
		{
			Position = position;
			Action = action;
			Right = right;
		}

		public int Position { get; }
		public int Action { get; }
		public bool Right { get; }
	}

	public partial class SwipeListViewCloseStartedEventArgs : EventArgs
	{
		public SwipeListViewCloseStartedEventArgs(int position, bool right)
		{
			Position = position;
			Right = right;
		}

		public int Position { get; }
		public bool Right { get; }
	}

	public partial class SwipeListViewClosedEventArgs : EventArgs
	{
		public SwipeListViewClosedEventArgs(int position, bool fromRight)
		{
			Position = position;
			FromRight = fromRight;
		}

		public int Position { get; }
		public bool FromRight { get; }
	}

	public partial class SwipeListViewMovedEventArgs : EventArgs
	{
		public SwipeListViewMovedEventArgs(int position, float x)
		{
			Position = position;
			X = x;
		}

		public int Position { get; }
		public float X { get; }
	}

	public partial class SwipeListViewClickedEventArgs : EventArgs
	{
		public SwipeListViewClickedEventArgs(int position)
		{
			Position = position;
		}

		public int Position { get; }
	}
}
