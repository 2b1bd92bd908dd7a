// Stand-in for Android.OS.Handler and Looper (Xamarin.Android): the main looper is one thread that runs posted
// actions in order, each at its time (issue 4's part).
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public partial class Handler : Java.Lang.Object
	{
		private readonly Looper looper;

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		public bool Post(Action action)
		{
			return PostDelayed(action, 0);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.Enqueue(action, delayMillis);
			return true;
		}
	}

	public partial class Looper : Java.Lang.Object
	{
		private static readonly Looper mainLooper = new Looper();

		private readonly List<Tuple<DateTime, Action>> queue = new List<Tuple<DateTime, Action>>();

		private Looper()
		{
			new System.Threading.Thread(Loop) { IsBackground = true, Name = "main" }.Start();
		}

		public static Looper MainLooper {
			get { return mainLooper; }
		}

		internal void Enqueue(Action action, long delayMillis)
		{
			lock (queue) {
				DateTime due = DateTime.UtcNow.AddMilliseconds(delayMillis);
				int at = queue.FindIndex(m => m.Item1 > due);
				queue.Insert(at < 0 ? queue.Count : at, Tuple.Create(due, action));
				System.Threading.Monitor.Pulse(queue);
			}
		}

		private void Loop()
		{
			while (true) {
				Action next;
				lock (queue) {
					while (queue.Count == 0 || queue[0].Item1 > DateTime.UtcNow) {
						TimeSpan wait = queue.Count == 0 ? TimeSpan.FromMilliseconds(-1) : queue[0].Item1 - DateTime.UtcNow;
						System.Threading.Monitor.Wait(queue, wait > TimeSpan.Zero || queue.Count == 0 ? wait : TimeSpan.Zero);
					}
					next = queue[0].Item2;
					queue.RemoveAt(0);
				}
				try {
					next();
				} catch (Exception e) {
					Console.WriteLine("Main looper: " + e);
				}
			}
		}
	}
}
