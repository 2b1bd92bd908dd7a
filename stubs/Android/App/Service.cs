// Stand-in for Android.App.Service's lifecycle (Xamarin.Android): the host creates a service on
// StartService or BindService and calls these on the UI thread.
using Android.Content;
using Android.OS;

namespace Android.App
{
	public abstract partial class Service
	{
		public virtual void OnCreate ()
		{
		}

		public virtual StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

		public abstract IBinder OnBind (Intent intent);

		public virtual void OnDestroy ()
		{
		}

		public void StopSelf () => Host.StopService (this);
	}

	public abstract partial class IntentService : Service
	{
		readonly object gate = new object ();
		int queued;

		protected IntentService ()
		{
		}

		protected IntentService (string name)
		{
		}

		protected abstract void OnHandleIntent (Intent intent);

		public override IBinder OnBind (Intent intent) => null;

		/// <summary>Queues the intent for OnHandleIntent on the worker thread; the service stops when the queue is empty.</summary>
		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			lock (gate) {
				queued++;
				Host.Worker (this).Post (() => {
					try {
						OnHandleIntent (intent);
					} finally {
						lock (gate)
							if (--queued == 0)
								Looper.MainLooper.Enqueue (() => { lock (gate) if (queued == 0) StopSelf (); }, 0);
					}
				});
			}
			return StartCommandResult.NotSticky;
		}
	}
}
