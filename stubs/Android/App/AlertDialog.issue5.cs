// Stand-in for Android.App.AlertDialog and AlertDialog.Builder (Xamarin.Android): a dialog with a
// title, a message and a positive button, kept on the screen (Shown) until a button closes it.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	public partial class AlertDialog : Java.Lang.Object
	{
		/// <summary>The dialogs on the screen, the newest last.</summary>
		public static readonly List<AlertDialog> Shown = new List<AlertDialog>();

		public string Title { get; private set; }
		public string Message { get; private set; }
		public int IconId { get; private set; }
		public string PositiveButtonText { get; private set; }
		EventHandler<DialogClickEventArgs> positiveHandler;

		/// <summary>Presses the positive button: runs its handler and closes the dialog.</summary>
		public void ClickPositive()
		{
			positiveHandler?.Invoke(this, new DialogClickEventArgs(-1));
			Dismiss();
		}

		public void Dismiss()
		{
			lock (Shown)
				Shown.Remove(this);
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog = new AlertDialog();

			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				dialog.Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				dialog.Message = message;
				return this;
			}

			public Builder SetIcon(int iconId)
			{
				dialog.IconId = iconId;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.PositiveButtonText = text;
				dialog.positiveHandler = handler;
				return this;
			}

			public AlertDialog Show()
			{
				lock (Shown)
					Shown.Add(dialog);
				return dialog;
			}
		}
	}
}
