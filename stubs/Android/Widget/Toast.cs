// Stand-in for Android.Widget.Toast (Xamarin.Android): a shown toast's text is kept for the host to print.
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
	public partial class Toast : Java.Lang.Object
	{
		static readonly List<string> shown = new List<string>();

		Toast(Context context, string text, ToastLength duration)
		{
			Context = context;
			Text = text;
			Duration = duration;
		}

		public Context Context { get; }
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

		public void Show()
		{
			lock (shown)
				shown.Add(Text);
		}

		/// <summary>Host-facing: the texts of the toasts shown since the last call, oldest first; clears them.</summary>
		public static IList<string> TakeShown()
		{
			lock (shown) {
				var texts = shown.ToArray();
				shown.Clear();
				return texts;
			}
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}
}
