// Stand-in for Android.OS.Looper (Xamarin.Android): a thread's message queue. The main looper runs on
// a dedicated UI thread that the stand-in starts the first time it is asked for.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed partial class Looper : Java.Lang.Object
	{
		static readonly object mainGate = new object ();
		static Looper main;
		[ThreadStatic] static Looper current;

		readonly object gate = new object ();
		readonly List<(long Due, long Seq, Action Run)> queue = new List<(long, long, Action)> ();
		long seq, skipped;
		bool busy, quit;

		Looper ()
		{
			Thread = Thread.CurrentThread;
		}

		/// <summary>The thread this looper's messages run on.</summary>
		public Thread Thread { get; private set; }

		/// <summary>Exceptions thrown by messages that ran on this looper (an app crash on Android).</summary>
		public List<Exception> Errors { get; } = new List<Exception> ();

		public static Looper MainLooper {
			get {
				lock (mainGate) {
					if (main == null) {
						var ready = new ManualResetEventSlim ();
						var thread = new Thread (() => {
							Prepare ();
							main = current;
							ready.Set ();
							Loop ();
						}) { IsBackground = true, Name = "UI" };
						thread.Start ();
						ready.Wait ();
					}
					return main;
				}
			}
		}

		public static Looper MyLooper () => current;

		public static void Prepare ()
		{
			if (current != null)
				throw new InvalidOperationException ("Only one Looper may be created per thread");
			current = new Looper ();
		}

		/// <summary>Runs the current thread's queue until Quit.</summary>
		public static void Loop ()
		{
			var looper = current ?? throw new InvalidOperationException ("No Looper; Looper.Prepare() wasn't called on this thread.");
			while (true) {
				Action run;
				lock (looper.gate) {
					while (true) {
						if (looper.quit)
							return;
						long now = looper.Now;
						if (looper.queue.Count > 0 && looper.queue [0].Due <= now) {
							run = looper.queue [0].Run;
							looper.queue.RemoveAt (0);
							looper.busy = true;
							break;
						}
						looper.busy = false;
						Monitor.PulseAll (looper.gate);
						int wait = looper.queue.Count == 0 ? Timeout.Infinite : (int)Math.Min (int.MaxValue, looper.queue [0].Due - now);
						Monitor.Wait (looper.gate, wait);
					}
				}
				try {
					run ();
				} catch (Exception e) {
					lock (looper.Errors)
						looper.Errors.Add (e);
					Android.Util.Log.Error ("AndroidRuntime", "FATAL EXCEPTION: " + e);
				}
			}
		}

		public void Quit ()
		{
			lock (gate) {
				quit = true;
				Monitor.PulseAll (gate);
			}
		}

		/// <summary>Milliseconds on this looper's clock (uptime plus the time skipped by FastForward).</summary>
		internal long Now => System.Environment.TickCount64 + skipped;

		internal void Enqueue (Action run, long delayMillis)
		{
			lock (gate) {
				long due = Now + Math.Max (0, delayMillis), n = ++seq;
				int i = queue.FindIndex (m => m.Due > due);
				queue.Insert (i < 0 ? queue.Count : i, (due, n, run));
				Monitor.PulseAll (gate);
			}
		}

		internal bool IsCurrentThread => Thread.CurrentThread == Thread;

		/// <summary>Messages posted for later that have not run yet.</summary>
		public int PendingCount { get { lock (gate) return queue.Count; } }

		/// <summary>True when no message is due and none is running.</summary>
		public bool IsIdle {
			get {
				lock (gate)
					return !busy && (queue.Count == 0 || queue [0].Due > Now);
			}
		}

		/// <summary>Waits until the queue is idle (delayed messages not yet due don't count).
		/// False when the timeout passed first. From the looper's own thread it returns at once.</summary>
		public bool WaitIdle (TimeSpan timeout)
		{
			if (IsCurrentThread)
				return true;
			var end = DateTime.UtcNow + timeout;
			lock (gate) {
				while (busy || (queue.Count > 0 && queue [0].Due <= Now)) {
					var left = end - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
						return false;
					Monitor.Wait (gate, left < TimeSpan.FromMilliseconds (50) ? left : TimeSpan.FromMilliseconds (50));
				}
				return true;
			}
		}

		/// <summary>Moves this looper's clock on, so that messages posted with a delay fall due sooner.</summary>
		public void FastForward (TimeSpan span)
		{
			lock (gate) {
				skipped += (long)span.TotalMilliseconds;
				Monitor.PulseAll (gate);
			}
		}

		/// <summary>Runs an action on this looper's thread and waits for it; its exception is rethrown.</summary>
		public T Invoke<T> (Func<T> func)
		{
			if (IsCurrentThread)
				return func ();
			T result = default;
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Enqueue (() => {
					try {
						result = func ();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set ();
					}
				}, 0);
				done.Wait ();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
			return result;
		}

		public void Invoke (Action action) => Invoke<object> (() => { action (); return null; });
	}
}
