// Stand-in for Android.App.DialogFragment (Xamarin.Android): a fragment that shows the dialog made by
// OnCreateDialog while it is started, and removes itself when the dialog is dismissed.
using Android.OS;

namespace Android.App
{
	public partial class DialogFragment : Fragment
	{
		bool removing;

		public Dialog Dialog { get; private set; }

		public virtual Dialog OnCreateDialog (Bundle savedInstanceState) => new Dialog (Activity);

		public int Show (FragmentTransaction transaction, string tag)
		{
			transaction.Add (this, tag);
			return transaction.Commit ();
		}

		public void Show (FragmentManager manager, string tag) => Show (manager.BeginTransaction (), tag);

		public virtual void Dismiss ()
		{
			if (removing)
				return;
			removing = true;
			Dialog?.Dismiss ();
			// Commits allowing state loss even in Dismiss. Android's Dismiss commits normally, and
			// only DismissAllowingStateLoss allows state loss.
			FragmentManager?.BeginTransaction ().Remove (this).CommitAllowingStateLoss ();
		}

		internal override void OnStep (int newState, bool up)
		{
			if (up && newState == FragmentHost.ActivityCreated) {
				removing = false;
				Dialog = OnCreateDialog (null);
				if (View != null)
					Dialog.SetContentView (View);
				Dialog.Dismissed = Dismiss;
			} else if (up && newState == FragmentHost.Started) {
				Dialog.Show ();
			} else if (!up && newState == FragmentHost.Started) {
				Dialog.Hide ();
			} else if (!up && newState == FragmentHost.ActivityCreated) {
				Dialog.Dismissed = null;
				Dialog.Dismiss ();
				Dialog = null;
			}
		}
	}
}
