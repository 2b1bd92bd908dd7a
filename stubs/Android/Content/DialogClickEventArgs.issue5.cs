// Stand-in for Android.Content.DialogClickEventArgs (Xamarin.Android): which dialog button was pressed.
using System;

namespace Android.Content
{
	public partial class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}
}
