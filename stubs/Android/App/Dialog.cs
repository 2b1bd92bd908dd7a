// Stand-in for Android.App.Dialog (Xamarin.Android): a window kept on the host's screen while it shows.
using System;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		public Dialog (Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;

		/// <summary>The dialog's content view (SetContentView, or an AlertDialog's custom view).</summary>
		public View ContentView { get; private set; }

		/// <summary>Run when the dialog is dismissed (a DialogFragment removes itself).</summary>
		internal Action Dismissed;

		public virtual void Show ()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			Host.ShowDialog (this);
		}

		public virtual void Dismiss ()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			Host.RemoveDialog (this);
			Dismissed?.Invoke ();
		}

		public void Cancel () => Dismiss ();

		internal void Hide ()
		{
			IsShowing = false;
			Host.RemoveDialog (this);
		}

		public void SetCancelable (bool flag) => Cancelable = flag;

		public void SetCanceledOnTouchOutside (bool cancel) => CanceledOnTouchOutside = cancel;

		public bool RequestWindowFeature (int featureId) => true;

		public void SetContentView (int layoutResID) => ContentView = LayoutInflater.From (Context).Inflate (layoutResID, null);

		public void SetContentView (View view) => ContentView = view;

		public View FindViewById (int id) => ContentView?.FindViewById (id);

		public T FindViewById<T> (int id) where T : View => FindViewById (id) as T;
	}
}
