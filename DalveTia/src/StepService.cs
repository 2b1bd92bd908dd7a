using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;

namespace DalveTia
{
	/// <summary>
	/// Counts the phone's steps from the step-counter sensor while the app runs. Today's total is
	/// kept in StepCounterSettingsHelper (raised as "StepsToday"), and each finished hour is
	/// stored as a DbStepEntry, which SmallStepsChartFragment reads back. MainScreenActivity
	/// starts it and binds to it through StepServiceConnection.
	/// </summary>
	[Service]
	public class StepService : Service, ISensorEventListener, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private IBinder binder;
		private SensorManager sensorManager;
		private bool isRunning;

		public StepService()
		{
		}

		/// <summary>
		/// Steps counted on the phone today.
		/// </summary>
		public int StepsToday
		{
			get { return StepCounterSettingsHelper.CurrentDaySteps; }
		}

		public override IBinder OnBind(Intent intent)
		{
			binder = new StepServiceBinder(this);
			return binder;
		}

		/// <summary>
		/// The service is both started and bound; whichever comes first creates it, so the sensor
		/// is registered here.
		/// </summary>
		public override void OnCreate()
		{
			base.OnCreate();
			RegisterForSensorEvents();
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			if (isRunning)
			{
				sensorManager.UnregisterListener(this);
				isRunning = false;
			}
		}

		/// <summary>
		/// Phones without the step counter (before KitKat, or without the sensors) count nothing.
		/// </summary>
		private void RegisterForSensorEvents()
		{
			if (isRunning || !HelperMethods.IsKitKatWithStepCounter(PackageManager))
			{
				return;
			}
			sensorManager = (SensorManager)GetSystemService(SensorService);
			Sensor sensor = sensorManager.GetDefaultSensor(SensorType.StepCounter);
			if (sensor != null)
			{
				isRunning = sensorManager.RegisterListener(this, sensor, SensorDelay.Normal);
			}
		}

		public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
		{
		}

		public void OnSensorChanged(SensorEvent e)
		{
			CountSteps((long)e.Values[0], DateTime.Now);

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("StepsToday"));
			}
		}

		/// <summary>
		/// The sensor reports the total since the phone started. The first reading only sets the
		/// base; a reading below the last one means the phone restarted, so all of it is new.
		/// Steps taken while the service did not run are counted in the hour they are reported.
		/// </summary>
		private void CountSteps(long counterValue, DateTime now)
		{
			long lastCounterValue = StepCounterSettingsHelper.LastCounterValue;
			long newSteps = 0;
			if (lastCounterValue >= 0)
			{
				newSteps = counterValue >= lastCounterValue ? counterValue - lastCounterValue : counterValue;
			}
			StepCounterSettingsHelper.LastCounterValue = counterValue;

			var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			if (StepCounterSettingsHelper.CurrentHour != hour)
			{
				SaveHourEntry();
				StepCounterSettingsHelper.CurrentHour = hour;
				StepCounterSettingsHelper.CurrentHourSteps = 0;
			}
			if (StepCounterSettingsHelper.CurrentDay != now.Date)
			{
				StepCounterSettingsHelper.CurrentDay = now.Date;
				StepCounterSettingsHelper.CurrentDaySteps = 0;
			}

			StepCounterSettingsHelper.CurrentHourSteps += (int)newSteps;
			StepCounterSettingsHelper.CurrentDaySteps += (int)newSteps;
		}

		/// <summary>
		/// Stores the finished hour's steps under the hour's start; empty hours are not stored.
		/// </summary>
		private void SaveHourEntry()
		{
			int steps = StepCounterSettingsHelper.CurrentHourSteps;
			if (steps > 0)
			{
				DatabaseHelper.InsertOrUpdateStepEntry(new DbStepEntry
				{
					Date = StepCounterSettingsHelper.CurrentHour,
					Steps = steps
				});
			}
		}
	}
}
