// Stand-in for Android.Webkit.WebView (Xamarin.Android): keeps the address it is asked to load; shows nothing.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public partial class WebView : ViewGroup
	{
		protected internal override string ScreenState => Url == null ? null : "url=" + Url;

		public WebView(Context context) : base(context)
		{
		}

		public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public string Url { get; private set; }
		public void LoadUrl(string url) => Url = url;
	}
}
