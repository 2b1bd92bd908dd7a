// Stand-in for Android.Support.V4.App.Fragment (Xamarin.Android.Support.v4): a page fragment, hosted by a
// FragmentActivity's SupportFragmentManager; its view is made when it is added and goes when it is removed.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
	public partial class Fragment : Java.Lang.Object, IHostedFragment
	{
		int state;

		public FragmentActivity Activity { get; private set; }
		public Android.Views.View View { get; private set; }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public bool IsHidden { get; internal set; }
		public bool MenuVisible { get; private set; } = true;

		string IHostedFragment.Tag { get => Tag; set => Tag = value; }
		int IHostedFragment.Id { get => Id; set => Id = value; }
		bool IHostedFragment.IsHidden { get => IsHidden; set => IsHidden = value; }

		public virtual Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		/// <summary>A pager adapter shows the menu of its current page's fragment only.</summary>
		public virtual void SetMenuVisibility (bool menuVisible) => MenuVisible = menuVisible;

		public void StartActivity (Intent intent) => Host.StartActivity (intent, Activity, null);

		void IHostedFragment.OnHiddenChanged (bool hidden)
		{
		}

		void IHostedFragment.MoveToState (FragmentHost host, int target)
		{
			if (state < FragmentHost.ActivityCreated && target >= FragmentHost.ActivityCreated) {
				Activity = (FragmentActivity)host.Activity;
				View = OnCreateView (Activity.LayoutInflater, host.Container (Id), null);
				host.AttachView (this);
			} else if (state >= FragmentHost.ActivityCreated && target < FragmentHost.ActivityCreated) {
				host.DetachView (this);
				View = null;
				Activity = null;
			}
			state = target;
		}
	}
}
