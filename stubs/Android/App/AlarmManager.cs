// Stand-in for Android.App.AlarmManager (Xamarin.Android): alarms are kept; the host fires them
// (Host.FireAlarm), which sends their PendingIntent.
using System.Collections.Generic;

namespace Android.App
{
	public partial class AlarmManager : Java.Lang.Object
	{
		public const long IntervalDay = 86400000L;

		internal static readonly AlarmManager Instance = new AlarmManager ();

		public sealed class Alarm
		{
			public AlarmType Type { get; internal set; }
			/// <summary>When it goes off next, in milliseconds since 1970 (UTC).</summary>
			public long TriggerAtMillis { get; internal set; }
			/// <summary>0 for a one-time alarm.</summary>
			public long IntervalMillis { get; internal set; }
			public PendingIntent Operation { get; internal set; }
		}

		readonly List<Alarm> alarms = new List<Alarm> ();

		/// <summary>The alarms set, by the time they go off.</summary>
		public IReadOnlyList<Alarm> Alarms {
			get {
				lock (alarms) {
					var list = new List<Alarm> (alarms);
					list.Sort ((a, b) => a.TriggerAtMillis.CompareTo (b.TriggerAtMillis));
					return list;
				}
			}
		}

		void Add (Alarm alarm)
		{
			lock (alarms) {
				alarms.RemoveAll (a => a.Operation == alarm.Operation);
				alarms.Add (alarm);
			}
		}

		public void Set (AlarmType type, long triggerAtMillis, PendingIntent operation) => Add (new Alarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation });

		public void SetRepeating (AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) =>
			Add (new Alarm { Type = type, TriggerAtMillis = triggerAtMillis, IntervalMillis = intervalMillis, Operation = operation });

		public void Cancel (PendingIntent operation)
		{
			lock (alarms)
				alarms.RemoveAll (a => a.Operation == operation);
		}

		/// <summary>Sends the alarm's intent; a repeating alarm moves to its next time, a one-time alarm goes.</summary>
		internal void Fire (Alarm alarm)
		{
			lock (alarms) {
				if (alarm.IntervalMillis > 0)
					alarm.TriggerAtMillis += alarm.IntervalMillis;
				else
					alarms.Remove (alarm);
			}
			alarm.Operation.Send ();
		}
	}
}
