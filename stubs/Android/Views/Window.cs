// Stand-in for Android.Views.Window (Xamarin.Android): an activity's or dialog's window, holding its content view.
using Android.Content;
using Android.Widget;

namespace Android.Views
{
	public partial class Window : Java.Lang.Object
	{
		/// <summary>android.R.id.content, the id of the window's top view.</summary>
		const int ContentId = 0x01020002;

		public Window(Context context)
		{
			Context = context;
			DecorView = new FrameLayout(context) { Id = ContentId };
		}

		public Context Context { get; }

		/// <summary>The window's top view; the content view is its child.</summary>
		public FrameLayout DecorView { get; }
		public SoftInput SoftInputMode { get; private set; }
		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

		public void SetContentView(int layoutResID)
		{
			DecorView.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, DecorView, true);
		}

		public void SetContentView(View view)
		{
			DecorView.RemoveAllViews();
			if (view.Parent != null)
				view.Parent.RemoveView(view);
			DecorView.AddView(view);
		}

		public View FindViewById(int id) => DecorView.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => DecorView.FindViewById<T>(id);

		public void SetSoftInputMode(SoftInput mode)
		{
			SoftInputMode = mode;
		}
	}
}
