/*
 * Hands the running StepService to MainScreenActivity once binding succeeds, by storing the binder
 * and setting an isBoundSteps flag on the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace DalveTia
{
	public class StepServiceBinder : Binder
	{
		StepService stepService;

		public StepServiceBinder( StepService service ) { stepService = service; }
		public StepService StepService {
			get { return stepService; }
		}
	}

	public class StepServiceConnection : Java.Lang.Object, IServiceConnection
	{
		MainScreenActivity activity;
		public StepServiceConnection (MainScreenActivity activity)
		{
			this.activity = activity;
		}

		public void OnServiceConnected (ComponentName name, IBinder service)
		{
			StepServiceBinder serviceBinder = service as StepServiceBinder;

			// A binder of any other type leaves the activity unchanged; a later disconnect clears
			// only the flag, not the stored binder.
			if (serviceBinder != null) {
				activity.stepsBinder = serviceBinder;
				activity.isBoundSteps = true;
			}
		}

		public void OnServiceDisconnected (ComponentName name)
		{
			activity.isBoundSteps = false;
		}
	}
}
