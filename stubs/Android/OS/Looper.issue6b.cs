// Stand-in for Android.OS.Looper (Xamarin.Android), only what issue 6b's views need: the UI thread's message queue.
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public sealed partial class Looper : Java.Lang.Object
	{
		readonly List<(DateTime Due, long Seq, Action Work)> queue = new List<(DateTime, long, Action)>();
		long seq;

		public static Looper MainLooper { get; } = new Looper();

		internal bool Enqueue(Action work, long delayMillis)
		{
			lock (queue)
				queue.Add((DateTime.UtcNow.AddMilliseconds(Math.Max(delayMillis, 0)), seq++, work));
			return true;
		}

		/// <summary>Runs the queued work that is due, in order; returns how many ran.</summary>
		public int RunPending()
		{
			int ran = 0;
			while (true) {
				Action work;
				lock (queue) {
					int next = -1;
					for (int i = 0; i < queue.Count; i++)
						if (queue[i].Due <= DateTime.UtcNow && (next < 0 || queue[i].Due < queue[next].Due || (queue[i].Due == queue[next].Due && queue[i].Seq < queue[next].Seq)))
							next = i;
					if (next < 0)
						return ran;
					work = queue[next].Work;
					queue.RemoveAt(next);
				}
				work();
				ran++;
			}
		}
	}
}
