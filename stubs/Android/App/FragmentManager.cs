// Stand-in for Android.App.FragmentManager and FragmentTransaction (Xamarin.Android): transactions
// are run on the UI thread after the commit, as on Android.
using System.Collections.Generic;

namespace Android.App
{
	public partial class FragmentManager : Java.Lang.Object
	{
		internal readonly FragmentHost Host;

		internal FragmentManager (Activity activity)
		{
			Host = new FragmentHost (activity, this);
		}

		public FragmentTransaction BeginTransaction () => new FragmentTransaction (Host);

		public Fragment FindFragmentByTag (string tag) => Host.FindByTag (tag) as Fragment;

		/// <summary>The fragments added, in order.</summary>
		public IReadOnlyList<Fragment> Fragments => Host.Fragments.ConvertAll (f => (Fragment)f);

		public bool ExecutePendingTransactions () => Host.ExecutePending ();
	}

	public partial class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentHost host;
		readonly List<FragmentHost.Op> ops = new List<FragmentHost.Op> ();
		static int nextId;

		internal FragmentTransaction (FragmentHost host)
		{
			this.host = host;
		}

		FragmentTransaction Op (char kind, int containerId, Fragment fragment, string tag)
		{
			ops.Add (new FragmentHost.Op { Kind = kind, ContainerId = containerId, Fragment = fragment, Tag = tag });
			// As on Android, add(fragment, tag) names the fragment at once, committed or not.
			if (tag != null)
				fragment.Tag = tag;
			return this;
		}

		public FragmentTransaction Add (int containerViewId, Fragment fragment) => Op ('a', containerViewId, fragment, null);
		public FragmentTransaction Add (int containerViewId, Fragment fragment, string tag) => Op ('a', containerViewId, fragment, tag);
		public FragmentTransaction Add (Fragment fragment, string tag) => Op ('a', 0, fragment, tag);
		public FragmentTransaction Replace (int containerViewId, Fragment fragment) => Op ('r', containerViewId, fragment, null);
		public FragmentTransaction Remove (Fragment fragment) => Op ('d', 0, fragment, null);
		public FragmentTransaction Hide (Fragment fragment) => Op ('h', 0, fragment, null);
		public FragmentTransaction Show (Fragment fragment) => Op ('s', 0, fragment, null);

		/// <summary>
		/// Committing the same transaction twice queues its ops again in this stub; Android throws
		/// IllegalStateException.
		/// </summary>
		public int Commit ()
		{
			host.Enqueue (ops);
			// Every commit gets a new positive id in this stub; Android returns a negative number
			// unless addToBackStack was called.
			return ++nextId;
		}

		public int CommitAllowingStateLoss () => Commit ();
	}
}
