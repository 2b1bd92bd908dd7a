// Stand-in for Android.App.Fragment (Xamarin.Android): its lifecycle, run by the activity's
// FragmentManager (FragmentHost) with the activity's.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Fragment : Java.Lang.Object, IHostedFragment
	{
		int state;

		public Activity Activity { get; private set; }
		public FragmentManager FragmentManager { get; private set; }
		public View View { get; private set; }
		public string Tag { get; internal set; }
		public int Id { get; internal set; }
		public bool IsHidden { get; internal set; }
		public bool IsAdded => Activity != null && FragmentManager != null && state >= FragmentHost.Created;
		public bool RetainInstance { get; set; }
		public Bundle Arguments { get; set; }
		public Android.Content.Res.Resources Resources => Activity.Resources;

		string IHostedFragment.Tag { get => Tag; set => Tag = value; }
		int IHostedFragment.Id { get => Id; set => Id = value; }
		bool IHostedFragment.IsHidden { get => IsHidden; set => IsHidden = value; }

		public virtual void OnAttach (Activity activity)
		{
		}

		public virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnActivityCreated (Bundle savedInstanceState)
		{
		}

		public virtual void OnStart ()
		{
		}

		public virtual void OnResume ()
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

		public virtual void OnDetach ()
		{
		}

		public virtual void OnHiddenChanged (bool hidden)
		{
		}

		public virtual void OnSaveInstanceState (Bundle outState)
		{
		}

		public void StartActivity (Intent intent) => Host.StartActivity (intent, Activity, null);

		public void StartActivityForResult (Intent intent, int requestCode) => Host.StartActivity (intent, Activity, requestCode);

		/// <summary>Hooks for DialogFragment: after the view is made, on start, on stop, before the view goes.</summary>
		internal virtual void OnStep (int newState, bool up)
		{
		}

		void IHostedFragment.MoveToState (FragmentHost host, int target)
		{
			while (state < target) {
				switch (state) {
				case FragmentHost.None:
					Activity = host.Activity;
					FragmentManager = (FragmentManager)host.Manager;
					OnAttach (Activity);
					// Passes null for the saved state every time. Android passes the saved bundle
					// when it recreates a fragment.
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
				OnStep (state, true);
			}
			while (state > target) {
				OnStep (state, false);
				switch (state) {
				// Leaving Resumed calls nothing here. Android calls the fragment's OnPause at this
				// step, and this stub has no OnPause.
				case FragmentHost.Resumed:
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
					OnDetach ();
					Activity = null;
					FragmentManager = null;
					break;
				}
				state--;
			}
		}
	}
}
