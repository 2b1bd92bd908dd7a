// Stand-in for Android.Support.V4.App.Fragment (Xamarin.Android.Support.v4): the same lifecycle as
// Android.App.Fragment, hosted by a FragmentActivity's SupportFragmentManager.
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
		public FragmentManager FragmentManager { get; private set; }
		public Android.Views.View View { get; private set; }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public bool IsHidden { get; internal set; }
		public bool IsAdded => Activity != null && state >= FragmentHost.Created;
		public bool MenuVisible { get; private set; } = true;

		string IHostedFragment.Tag { get => Tag; set => Tag = value; }
		int IHostedFragment.Id { get => Id; set => Id = value; }
		bool IHostedFragment.IsHidden { get => IsHidden; set => IsHidden = value; }

		public virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		public virtual Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnActivityCreated (Bundle savedInstanceState)
		{
		}

		public virtual void OnStart ()
		{
		}

		public virtual void OnResume ()
		{
		}

		public virtual void OnPause ()
		{
		}

		public virtual void OnStop ()
		{
		}

		public virtual void OnDestroyView ()
		{
		}

		public virtual void OnDestroy ()
		{
		}

		public virtual void OnHiddenChanged (bool hidden)
		{
		}

		/// <summary>A pager adapter shows the menu of its current page's fragment only.</summary>
		public virtual void SetMenuVisibility (bool menuVisible) => MenuVisible = menuVisible;

		public void StartActivity (Intent intent) => Host.StartActivity (intent, Activity, null);

		void IHostedFragment.MoveToState (FragmentHost host, int target)
		{
			while (state < target) {
				switch (state) {
				case FragmentHost.None:
					Activity = (FragmentActivity)host.Activity;
					FragmentManager = (FragmentManager)host.Manager;
					OnCreate (null);
					break;
				case FragmentHost.Created:
					View = OnCreateView (Activity.LayoutInflater, host.Container (Id), null);
					host.AttachView (this);
					OnActivityCreated (null);
					break;
				case FragmentHost.ActivityCreated:
					OnStart ();
					break;
				case FragmentHost.Started:
					OnResume ();
					break;
				}
				state++;
			}
			while (state > target) {
				switch (state) {
				case FragmentHost.Resumed:
					OnPause ();
					break;
				case FragmentHost.Started:
					OnStop ();
					break;
				case FragmentHost.ActivityCreated:
					OnDestroyView ();
					host.DetachView (this);
					View = null;
					break;
				case FragmentHost.Created:
					OnDestroy ();
					Activity = null;
					FragmentManager = null;
					break;
				}
				state--;
			}
		}
	}
}
