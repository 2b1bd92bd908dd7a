// Stand-in for Android.Hardware's SensorManager, Sensor, ISensorEventListener, SensorEvent and their
// enums (Xamarin.Android): a simulated step counter and step detector. The host walks (Host.Walk);
// listeners get the events on the UI thread; a new counter listener first gets the current total.
using System.Collections.Generic;

namespace Android.Hardware
{
	public partial class SensorManager : Java.Lang.Object
	{
		internal static readonly SensorManager Instance = new SensorManager ();

		static readonly Sensor counter = new Sensor { Type = SensorType.StepCounter, Name = "Step Counter" };
		static readonly Sensor detector = new Sensor { Type = SensorType.StepDetector, Name = "Step Detector" };
		readonly List<(ISensorEventListener Listener, Sensor Sensor)> listeners = new List<(ISensorEventListener, Sensor)> ();
		long stepsSinceBoot;

		public Sensor GetDefaultSensor (SensorType type) => type == SensorType.StepCounter ? counter : type == SensorType.StepDetector ? detector : null;

		public bool RegisterListener (ISensorEventListener listener, Sensor sensor, SensorDelay rateUs)
		{
			lock (listeners)
				listeners.Add ((listener, sensor));
			// The counter, an on-change sensor, reports its current total to a new listener.
			if (sensor == counter)
				Android.App.Host.Post (() => {
					lock (listeners)
						if (!listeners.Contains ((listener, sensor)))
							return;
					listener.OnSensorChanged (new SensorEvent { Sensor = counter, Values = new [] { (float)stepsSinceBoot } });
				});
			return true;
		}

		public void UnregisterListener (ISensorEventListener listener)
		{
			lock (listeners)
				listeners.RemoveAll (l => l.Listener == listener);
		}

		/// <summary>The user walks: the counter (steps since boot) and one detector event per step.</summary>
		internal void Walk (int steps)
		{
			(ISensorEventListener Listener, Sensor Sensor)[] now;
			lock (listeners)
				now = listeners.ToArray ();
			for (int i = 0; i < steps; i++) {
				stepsSinceBoot++;
				foreach (var l in now)
					if (l.Sensor == detector)
						l.Listener.OnSensorChanged (new SensorEvent { Sensor = detector, Values = new [] { 1f } });
			}
			foreach (var l in now)
				if (l.Sensor == counter)
					l.Listener.OnSensorChanged (new SensorEvent { Sensor = counter, Values = new [] { (float)stepsSinceBoot } });
		}
	}

	public sealed partial class Sensor : Java.Lang.Object
	{
		public SensorType Type { get; internal set; }
		public string Name { get; internal set; }
	}

	public partial class SensorEvent : Java.Lang.Object
	{
		public Sensor Sensor { get; internal set; }
		public IList<float> Values { get; internal set; }
	}

	public partial interface ISensorEventListener : Android.Runtime.IJavaObject
	{
		void OnAccuracyChanged (Sensor sensor, SensorStatus accuracy);
		void OnSensorChanged (SensorEvent e);
	}

	public enum SensorType
	{
		StepDetector = 18,
		StepCounter = 19,
	}

	public enum SensorDelay
	{
		Fastest = 0,
		Game = 1,
		Ui = 2,
		Normal = 3,
	}

	public enum SensorStatus
	{
		Unreliable = 0,
		AccuracyLow = 1,
		AccuracyMedium = 2,
		AccuracyHigh = 3,
	}
}
