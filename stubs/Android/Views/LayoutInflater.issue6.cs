// Stand-in for Android.Views.LayoutInflater (Xamarin.Android): the members the activity, dialog and
// fragment hosts call, until the view stand-in brings the layout reader.
using System;
using Android.Content;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		public static LayoutInflater From (Context context) => new LayoutInflater ();

		public View Inflate (int resource, ViewGroup root) => throw new NotSupportedException ("Layouts are read by the view stand-in");
	}
}
