// Stand-in for Android.Support.V4.App.FragmentActivity, FragmentManager and FragmentTransaction (Xamarin.Android.Support.v4).
using Android.App;

namespace Android.Support.V4.App
{
	public partial class FragmentActivity : Activity
	{
		FragmentManager supportFragmentManager;

		public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager (this);
	}

	public partial class FragmentManager : Java.Lang.Object
	{
		internal readonly FragmentHost Host;

		internal FragmentManager (Activity activity)
		{
			Host = new FragmentHost (activity, this);
		}

		public Fragment FindFragmentByTag (string tag) => Host.FindByTag (tag) as Fragment;

		/// <summary>Adds a fragment to a container at once (a pager's page).</summary>
		internal void AddNow (int containerId, Fragment fragment, string tag)
		{
			Host.Enqueue (new System.Collections.Generic.List<FragmentHost.Op> { new FragmentHost.Op { Kind = 'a', ContainerId = containerId, Fragment = fragment, Tag = tag } });
			Host.ExecutePending ();
		}
	}

	public abstract partial class FragmentTransaction : Java.Lang.Object
	{
	}
}
