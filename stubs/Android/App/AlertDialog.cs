// Stand-in for Android.App.AlertDialog and AlertDialog.Builder (Xamarin.Android): title, message, icon,
// custom view and up to three buttons; pressing a button (Host.PressDialogButton) runs its handler and
// dismisses the dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public partial class AlertDialog : Dialog
	{
		readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons =
			new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)> ();

		protected AlertDialog (Context context) : base (context)
		{
		}

		public string Title { get; internal set; }
		public string Message { get; private set; }
		public int IconId { get; internal set; }

		/// <summary>The buttons set, positive, negative then neutral, with their texts.</summary>
		public IReadOnlyList<(DialogButtonType Which, string Text)> Buttons {
			get {
				var list = new List<(DialogButtonType, string)> ();
				foreach (var which in new [] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
					if (buttons.TryGetValue (which, out var b))
						list.Add ((which, b.Text));
				return list;
			}
		}

		public void SetMessage (string message) => Message = message;

		internal void SetButton (DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => buttons [which] = (text, handler);

		/// <summary>Runs the button's handler, then dismisses the dialog.</summary>
		public void Press (DialogButtonType which)
		{
			if (!buttons.TryGetValue (which, out var button))
				throw new InvalidOperationException ("The dialog has no " + which + " button");
			button.Handler?.Invoke (this, new DialogClickEventArgs ((int)which));
			Dismiss ();
		}

		public partial class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder (Context context)
			{
				dialog = new AlertDialog (context);
				Context = context;
			}

			public Context Context { get; private set; }

			public Builder SetTitle (string title)
			{
				dialog.Title = title;
				return this;
			}

			public Builder SetTitle (int titleId) => SetTitle (Context.GetString (titleId));

			public Builder SetMessage (string message)
			{
				dialog.SetMessage (message);
				return this;
			}

			public Builder SetMessage (int messageId) => SetMessage (Context.GetString (messageId));

			public Builder SetIcon (int iconId)
			{
				dialog.IconId = iconId;
				return this;
			}

			public Builder SetView (View view)
			{
				dialog.SetContentView (view);
				return this;
			}

			public Builder SetCancelable (bool cancelable)
			{
				dialog.SetCancelable (cancelable);
				return this;
			}

			Builder Button (DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.SetButton (which, text, handler);
				return this;
			}

			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) => Button (DialogButtonType.Positive, text, handler);

			public Builder SetPositiveButton (int textId, EventHandler<DialogClickEventArgs> handler) => Button (DialogButtonType.Positive, Context.GetString (textId), handler);

			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) => Button (DialogButtonType.Negative, text, handler);

			public Builder SetNeutralButton (string text, EventHandler<DialogClickEventArgs> handler) => Button (DialogButtonType.Neutral, text, handler);

			/// <summary>
			/// Create and Show both hand back the one dialog made in the Builder's constructor, so
			/// every call on a builder returns that same dialog with all its settings so far.
			/// Android's Builder makes a new AlertDialog on each create or show.
			/// </summary>
			public AlertDialog Create () => dialog;

			public AlertDialog Show ()
			{
				dialog.Show ();
				return dialog;
			}
		}
	}
}
