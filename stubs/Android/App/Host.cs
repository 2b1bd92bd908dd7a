// Part of the Android stand-in (no Android type): the system side of the host. It loads the app, keeps
// the activity stack, services, receivers, dialogs, browser and picker requests, runs them on the UI
// thread (Looper.MainLooper), and offers the host runner and tests their actions and the screen state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public static partial class Host
	{
		static readonly List<Activity> stack = new List<Activity> ();
		static readonly List<Dialog> dialogs = new List<Dialog> ();
		static readonly List<(Context Owner, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)> ();
		static readonly List<Service> services = new List<Service> ();
		static readonly HashSet<Service> started = new HashSet<Service> ();
		static readonly List<(IServiceConnection Connection, Service Service)> bindings = new List<(IServiceConnection, Service)> ();
		static readonly Dictionary<Service, Handler> workers = new Dictionary<Service, Handler> ();
		static readonly List<string> browser = new List<string> ();
		static readonly List<string> log = new List<string> ();
		static readonly List<Intent> otherApps = new List<Intent> ();
		static int startId;

		/// <summary>The app's assembly (its activities, services and receivers).</summary>
		public static Assembly App { get; private set; }

		/// <summary>The app's package name (from its AndroidManifest.xml when Load finds one).</summary>
		public static string PackageName { get; set; } = "app";

		/// <summary>The app's private data folder (shared preferences, external storage, databases).</summary>
		public static string DataDirectory { get; set; } = Path.Combine (Path.GetTempPath (), "android-host", "data");

		public static Application Application { get; private set; }

		/// <summary>Loads the app: its resources (when root, the folder with Resources/ and Assets/, is given)
		/// and its Application object, created on the UI thread.</summary>
		public static void Load (Assembly app, string root = null)
		{
			App = app;
			if (root != null) {
				Android.Content.Res.AppResources.Load (app, root);
				var manifest = Path.Combine (root, "Properties", "AndroidManifest.xml");
				if (File.Exists (manifest))
					PackageName = (string)XDocument.Load (manifest).Root.Attribute ("package") ?? PackageName;
			}
			Directory.CreateDirectory (DataDirectory);
			RunOnUi (() => {
				var type = app.GetTypes ().FirstOrDefault (t => typeof (Application).IsAssignableFrom (t) && !t.IsAbstract);
				Application = type == null ? new Application () : (Application)Activator.CreateInstance (type, true);
				Application.OnCreate ();
			});
		}

		/// <summary>Back to a fresh device (between tests): activities destroyed, services stopped, and no
		/// dialogs, receivers, notifications, alarms, browser or picker requests, log lines or crashes left.</summary>
		public static void Reset () => RunOnUi (() => {
			foreach (var activity in Activities.Reverse ())
				Destroy (activity);
			foreach (var service in Services) {
				lock (services)
					services.Remove (service);
				service.OnDestroy ();
			}
			lock (services) {
				started.Clear ();
				bindings.Clear ();
			}
			lock (workers) {
				foreach (var worker in workers.Values)
					worker.Looper.Quit ();
				workers.Clear ();
			}
			lock (dialogs)
				dialogs.Clear ();
			lock (receivers)
				receivers.Clear ();
			foreach (var n in Notifications)
				NotificationManager.Instance.Cancel (n.Id);
			foreach (var alarm in Alarms)
				AlarmManager.Instance.Cancel (alarm.Operation);
			PendingIntent.CancelAll ();
			PendingPick = null;
			lock (browser)
				browser.Clear ();
			lock (otherApps)
				otherApps.Clear ();
			lock (log)
				log.Clear ();
			var errors = Looper.MainLooper.Errors;
			lock (errors)
				errors.Clear ();
		});

		internal static ActivityAttribute ActivityInfo (Type type) => type.GetCustomAttribute<ActivityAttribute> ();

		// ---- the UI thread ----

		internal static void Post (Action action) => Looper.MainLooper.Enqueue (action, 0);

		/// <summary>Runs the action on the UI thread and waits for it (its exception is rethrown).</summary>
		public static void RunOnUi (Action action) => Looper.MainLooper.Invoke (action);

		public static T RunOnUi<T> (Func<T> func) => Looper.MainLooper.Invoke (func);

		/// <summary>Waits until the UI thread has no message due (delayed ones not yet due don't count).</summary>
		public static bool WaitIdle (TimeSpan timeout) => Looper.MainLooper.WaitIdle (timeout);

		/// <summary>Waits until the condition, checked on the UI thread, holds; false on timeout.</summary>
		public static bool WaitFor (Func<bool> condition, TimeSpan timeout)
		{
			var end = DateTime.UtcNow + timeout;
			while (true) {
				Looper.MainLooper.WaitIdle (end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero);
				if (RunOnUi (condition))
					return true;
				if (DateTime.UtcNow >= end)
					return false;
				Thread.Sleep (20);
			}
		}

		/// <summary>Moves the UI thread's clock on: messages posted with a delay fall due sooner.</summary>
		public static void FastForward (TimeSpan span) => Looper.MainLooper.FastForward (span);

		/// <summary>Exceptions thrown on the UI thread by posted work (a crash on Android).</summary>
		public static IReadOnlyList<Exception> Crashes {
			get {
				var errors = Looper.MainLooper.Errors;
				lock (errors)
					return errors.ToArray ();
			}
		}

		/// <summary>Log lines (Android.Util.Log and the host's own notes).</summary>
		public static IReadOnlyList<string> Log { get { lock (log) return log.ToArray (); } }

		internal static void AddLog (string line)
		{
			lock (log)
				log.Add (line);
		}

		// ---- activities ----

		/// <summary>The activity stack, bottom first.</summary>
		public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToArray (); } }

		/// <summary>The activity on top (the one the user sees), or null.</summary>
		public static Activity Current { get { lock (stack) return stack.LastOrDefault (); } }

		/// <summary>The process importance of the app, as ActivityManager reports it.</summary>
		internal static Importance Importance {
			get {
				var top = Current;
				if (top != null && top.State == Activity.LifeState.Resumed)
					return Importance.Foreground;
				if (top != null)
					return Importance.Background;
				lock (services)
					return services.Count > 0 ? Importance.Service : Importance.Empty;
			}
		}

		/// <summary>Starts an activity as the system does (launcher, deep link, notification) and returns it;
		/// null when the intent went to the browser or the picker.</summary>
		public static Activity Start (Intent intent) => RunOnUi (() => Launch (intent, null, null));

		/// <summary>Starts the activity marked [Activity(MainLauncher = true)].</summary>
		public static Activity StartMain ()
		{
			var type = App.GetTypes ().First (t => ActivityInfo (t)?.MainLauncher == true);
			return Start (new Intent (Application, type));
		}

		/// <summary>The back key: cancels the top dialog if it may be cancelled, else the top activity's OnBackPressed.</summary>
		public static void Back () => RunOnUi (() => {
			var dialog = ShownDialogs.LastOrDefault ();
			if (dialog != null) {
				if (dialog.Cancelable)
					dialog.Cancel ();
				return;
			}
			Current?.OnBackPressed ();
		});

		/// <summary>Opens the options menu: the top activity fills the given menu.</summary>
		public static bool ShowMenu (Android.Views.IMenu menu) => RunOnUi (() => Current.OnCreateOptionsMenu (menu));

		/// <summary>Selects an item of the options menu (or the action bar's home item).</summary>
		public static bool SelectMenuItem (Android.Views.IMenuItem item) => RunOnUi (() => Current.OnOptionsItemSelected (item));

		/// <summary>Selects a tab of the top activity's action bar.</summary>
		public static void SelectTab (int position) => RunOnUi (() => Current.ActionBar.SelectTab (Current.ActionBar.GetTabAt (position)));

		/// <summary>Context.StartActivity and StartActivityForResult: the activity starts on the UI thread after the call.</summary>
		internal static void StartActivity (Intent intent, Activity from, int? requestCode)
		{
			Interlocked.Increment (ref launching);
			Post (() => {
				Interlocked.Decrement (ref launching);
				Launch (intent, from, requestCode);
			});
		}

		/// <summary>Activities started and not yet launched on the UI thread.</summary>
		static int launching;

		static Activity Launch (Intent intent, Activity from, int? requestCode)
		{
			var type = intent.Component;
			if (type == null && intent.Action == Intent.ActionChooser)
				intent = intent.GetIntentExtra (Intent.ExtraIntent) ?? intent;
			if (type == null && intent.Action == Intent.ActionGetContent) {
				PendingPick = (from, requestCode ?? -1, intent);
				AddLog ("picker opened for " + (intent.Type ?? "*/*"));
				return null;
			}
			if (type == null && intent.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable) {
				AskToEnableBluetooth (from, requestCode ?? -1);
				return null;
			}
			if (type == null)
				type = FindActivity (intent);
			if (type == null && intent.Action == Intent.ActionView && intent.Data != null) {
				lock (browser)
					browser.Add (intent.Data.ToString ());
				AddLog ("browser opened " + intent.Data);
				return null;
			}
			if (type == null || !typeof (Activity).IsAssignableFrom (type))
				throw new InvalidOperationException ("No Activity found to handle " + intent);

			var flags = intent.Flags;
			if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
				foreach (var old in Activities.Reverse ())
					Destroy (old);
			var existing = Activities.LastOrDefault (a => a.GetType () == type && !a.IsFinishing);
			var top = Current;
			if (existing != null && (flags & ActivityFlags.ClearTop) != 0) {
				foreach (var above in Activities.SkipWhile (a => a != existing).Skip (1).Reverse ())
					Destroy (above);
				if ((flags & ActivityFlags.SingleTop) != 0) {
					Resume (existing);
					return existing;
				}
				Destroy (existing);
			} else if (existing != null && (flags & ActivityFlags.ReorderToFront) != 0) {
				if (existing != top) {
					Pause (top);
					lock (stack) {
						stack.Remove (existing);
						stack.Add (existing);
					}
					Resume (existing);
					Stop (top);
				}
				return existing;
			} else if (existing != null && existing == top && (flags & ActivityFlags.SingleTop) != 0) {
				return existing;
			}

			var previous = Current;
			Pause (previous);
			var activity = (Activity)Activator.CreateInstance (type, true);
			activity.Intent = intent;
			activity.BaseContext = Application;
			if (requestCode.HasValue && from != null) {
				activity.Caller = from;
				activity.RequestCode = requestCode.Value;
			}
			lock (stack)
				stack.Add (activity);
			activity.OnCreate (null);
			SetState (activity, Activity.LifeState.Created);
			if (!activity.IsFinishing) {
				// Activity.performStart runs the transactions committed in OnCreate before OnStart.
				foreach (var host in activity.FragmentHosts.ToArray ())
					host.ExecutePending ();
				activity.OnStart ();
				SetState (activity, Activity.LifeState.Started);
				activity.OnResume ();
				SetState (activity, Activity.LifeState.Resumed);
				if (previous != null && !previous.IsFinishing) {
					Stop (previous);
					if ((previous.Intent?.Flags & ActivityFlags.NoHistory) != 0)
						Finish (previous);
				}
			}
			return activity;
		}

		/// <summary>The app's activity whose [IntentFilter] takes the intent's action (and data scheme and host).</summary>
		static Type FindActivity (Intent intent)
		{
			foreach (var type in App?.GetTypes () ?? Type.EmptyTypes) {
				if (!typeof (Activity).IsAssignableFrom (type))
					continue;
				foreach (var filter in type.GetCustomAttributes<IntentFilterAttribute> ()) {
					if (filter.Actions == null || !filter.Actions.Contains (intent.Action))
						continue;
					if (filter.DataScheme != null && filter.DataScheme != intent.Data?.Scheme)
						continue;
					if (filter.DataHost != null && filter.DataHost != intent.Data?.Host)
						continue;
					if (filter.DataPath != null && filter.DataPath != intent.Data?.Path)
						continue;
					return type;
				}
			}
			return null;
		}

		static void SetState (Activity activity, Activity.LifeState state)
		{
			activity.State = state;
			foreach (var host in activity.FragmentHosts.ToArray ())
				host.Dispatch (state);
		}

		static void Pause (Activity activity)
		{
			if (activity == null || activity.State != Activity.LifeState.Resumed)
				return;
			foreach (var host in activity.FragmentHosts.ToArray ())
				host.Dispatch (Activity.LifeState.Paused);
			activity.OnPause ();
			activity.State = Activity.LifeState.Paused;
		}

		static void Stop (Activity activity)
		{
			if (activity == null || activity.State == Activity.LifeState.Initialized || activity.State >= Activity.LifeState.Stopped)
				return;
			Pause (activity);
			if (activity.State != Activity.LifeState.Created) {
				foreach (var host in activity.FragmentHosts.ToArray ())
					host.Dispatch (Activity.LifeState.Stopped);
				activity.OnStop ();
			}
			activity.State = Activity.LifeState.Stopped;
		}

		static void Resume (Activity activity)
		{
			if (activity.State == Activity.LifeState.Stopped) {
				activity.OnStart ();
				SetState (activity, Activity.LifeState.Started);
			}
			if (activity.State != Activity.LifeState.Resumed) {
				activity.OnResume ();
				SetState (activity, Activity.LifeState.Resumed);
			}
		}

		static void Destroy (Activity activity)
		{
			if (activity.State == Activity.LifeState.Destroyed)
				return;
			activity.IsFinishing = true;
			Stop (activity);
			lock (stack)
				stack.Remove (activity);
			foreach (var host in activity.FragmentHosts.ToArray ())
				host.Dispatch (Activity.LifeState.Destroyed);
			activity.OnDestroy ();
			activity.State = Activity.LifeState.Destroyed;
			foreach (var dialog in Dialogs.Where (d => d.Context == activity))
				RemoveDialog (dialog);
			lock (receivers)
				receivers.RemoveAll (r => r.Owner == activity);
		}

		/// <summary>Activity.Finish: the activity goes on the UI thread after the call; the one below resumes
		/// (after OnActivityResult when it started it for a result) unless an activity started meanwhile comes on top.</summary>
		internal static void Finish (Activity activity)
		{
			if (activity.IsFinishing)
				return;
			activity.IsFinishing = true;
			Post (() => {
				if (activity.State == Activity.LifeState.Destroyed)
					return;
				bool wasTop = Current == activity;
				Pause (activity);
				lock (stack)
					stack.Remove (activity);
				var caller = activity.Caller;
				if (caller != null && caller.State != Activity.LifeState.Destroyed)
					caller.OnActivityResult (activity.RequestCode, activity.ResultCode, activity.ResultData);
				var next = Current;
				if (wasTop && next != null && !next.IsFinishing) {
					// An activity started before this ran (finish(); startActivity(...)) comes on top instead.
					if (Volatile.Read (ref launching) > 0)
						Post (() => {
							if (Current == next && !next.IsFinishing)
								Resume (next);
						});
					else
						Resume (next);
				}
				Destroy (activity);
			});
		}

		// ---- system activities: browser and content picker ----

		/// <summary>The addresses opened in the browser (ACTION_VIEW intents no app activity takes).</summary>
		public static IReadOnlyList<string> BrowserHistory { get { lock (browser) return browser.ToArray (); } }

		/// <summary>An open content picker (ACTION_GET_CONTENT): who asked, with which request code.</summary>
		public static (Activity Caller, int RequestCode, Intent Intent)? PendingPick { get; private set; }

		/// <summary>The user picks a file in the open picker: the caller gets Result.Ok with its file:// URI.</summary>
		public static void PickContent (string path) => ClosePicker (Result.Ok, new Intent { Data = Android.Net.Uri.Parse (new Uri (Path.GetFullPath (path)).AbsoluteUri) });

		/// <summary>The user leaves the open picker: the caller gets Result.Canceled.</summary>
		public static void CancelPick () => ClosePicker (Result.Canceled, null);

		static void ClosePicker (Result result, Intent data) => RunOnUi (() => {
			var pick = PendingPick ?? throw new InvalidOperationException ("No picker is open");
			PendingPick = null;
			if (pick.Caller != null && pick.RequestCode >= 0)
				pick.Caller.OnActivityResult (pick.RequestCode, result, data);
		});

		// ---- dialogs ----

		/// <summary>The dialogs on the screen, the top one last.</summary>
		public static IReadOnlyList<Dialog> Dialogs { get { lock (dialogs) return dialogs.ToArray (); } }

		/// <summary>The dialogs the user sees: those of the top activity (or of no activity), the top one last.</summary>
		public static IReadOnlyList<Dialog> ShownDialogs => Dialogs.Where (d => d.Context is not Activity a || a == Current).ToArray ();

		internal static void ShowDialog (Dialog dialog)
		{
			lock (dialogs)
				dialogs.Add (dialog);
		}

		internal static void RemoveDialog (Dialog dialog)
		{
			lock (dialogs)
				dialogs.Remove (dialog);
		}

		/// <summary>Presses the button with that text on the top dialog that has one.</summary>
		public static void PressDialogButton (string text) => RunOnUi (() => {
			foreach (var dialog in Dialogs.Reverse ().OfType<AlertDialog> ())
				foreach (var button in dialog.Buttons)
					if (button.Text == text) {
						dialog.Press (button.Which);
						return;
					}
			throw new InvalidOperationException ("No dialog button \"" + text + "\"");
		});

		// ---- notifications and alarms ----

		/// <summary>The notifications posted, oldest first.</summary>
		public static IReadOnlyList<(int Id, Notification Notification)> Notifications => NotificationManager.Instance.Posted;

		/// <summary>Taps a notification: sends its content intent and, when it auto-cancels, removes it.</summary>
		public static void TapNotification (int id) => RunOnUi (() => {
			var notification = Notifications.First (n => n.Id == id).Notification;
			if (notification.AutoCancel)
				NotificationManager.Instance.Cancel (id);
			notification.ContentIntent?.Send ();
		});

		/// <summary>The alarms set, by the time they go off.</summary>
		public static IReadOnlyList<AlarmManager.Alarm> Alarms => AlarmManager.Instance.Alarms;

		/// <summary>Fires the alarm at that index of Alarms.</summary>
		public static void FireAlarm (int index) => RunOnUi (() => AlarmManager.Instance.Fire (Alarms [index]));

		/// <summary>The user walks that many steps: the phone's step counter and step detector report them.</summary>
		public static void Walk (int steps) => RunOnUi (() => Android.Hardware.SensorManager.Instance.Walk (steps));

		/// <summary>A person of that weight (kg) stands on the scales in range (0: steps off); a scale weighs them
		/// when the phone listens to it.</summary>
		public static void Stand (float kg)
		{
			foreach (var scale in Android.Bluetooth.BluetoothAdapter.DefaultAdapter.DevicesInRange ().OfType<Android.Bluetooth.SimulatedScale> ())
				scale.StandingWeight = kg;
		}

		// ---- broadcasts ----

		/// <summary>The system sends a broadcast (e.g. BOOT_COMPLETED, a Bluetooth state change). A locale change
		/// is first a configuration change: the running activities that declare ConfigChanges.Locale get
		/// OnConfigurationChanged.</summary>
		public static void Broadcast (Intent intent) => RunOnUi (() => {
			if (intent.Action == Intent.ActionLocaleChanged)
				foreach (var activity in Activities.Where (a => !a.IsFinishing && (ActivityInfo (a.GetType ())?.ConfigurationChanges & Android.Content.PM.ConfigChanges.Locale) != 0))
					activity.OnConfigurationChanged (new Android.Content.Res.Configuration ());
			Deliver (intent);
		});

		internal static void SendBroadcast (Intent intent) => Post (() => Deliver (intent));

		internal static void RegisterReceiver (Context owner, BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers)
				receivers.Add ((owner, receiver, filter));
		}

		internal static void UnregisterReceiver (BroadcastReceiver receiver)
		{
			lock (receivers)
				if (receivers.RemoveAll (r => r.Receiver == receiver) == 0)
					throw new ArgumentException ("Receiver not registered: " + receiver);
		}

		/// <summary>Delivers to the receiver the intent names, else to the registered receivers whose filter
		/// has the action and to the app's [BroadcastReceiver] classes whose [IntentFilter] has it.</summary>
		static void Deliver (Intent intent)
		{
			if (intent.Component != null) {
				((BroadcastReceiver)Activator.CreateInstance (intent.Component, true)).OnReceive (Application, intent);
				return;
			}
			(Context Owner, BroadcastReceiver Receiver, IntentFilter Filter)[] registered;
			lock (receivers)
				registered = receivers.ToArray ();
			foreach (var r in registered)
				if (r.Filter.HasAction (intent.Action))
					r.Receiver.OnReceive (r.Owner, intent);
			foreach (var type in App?.GetTypes () ?? Type.EmptyTypes)
				if (typeof (BroadcastReceiver).IsAssignableFrom (type) && type.GetCustomAttribute<BroadcastReceiverAttribute> () != null
					&& type.GetCustomAttributes<IntentFilterAttribute> ().Any (f => f.Actions != null && f.Actions.Contains (intent.Action)))
					((BroadcastReceiver)Activator.CreateInstance (type, true)).OnReceive (Application, intent);
		}

		// ---- services ----

		/// <summary>The services running.</summary>
		public static IReadOnlyList<Service> Services { get { lock (services) return services.ToArray (); } }

		static Service ServiceFor (Intent intent, bool create)
		{
			var type = intent.Component ?? throw new InvalidOperationException ("Service Intent must be explicit: " + intent);
			Service service;
			lock (services) {
				service = services.FirstOrDefault (s => s.GetType () == type);
				if (service != null || !create)
					return service;
				service = (Service)Activator.CreateInstance (type, true);
				service.BaseContext = Application;
				services.Add (service);
			}
			service.OnCreate ();
			return service;
		}

		/// <summary>Service intents the app sent to other apps' packages (e.g. the push registration), oldest first.</summary>
		public static IReadOnlyList<Intent> OtherAppIntents { get { lock (otherApps) return otherApps.ToArray (); } }

		/// <summary>Context.StartService: on the UI thread after the call, OnCreate (once) then OnStartCommand.
		/// An intent for another app's package is kept in OtherAppIntents (no such app runs here: null).</summary>
		internal static ComponentName StartService (Intent intent)
		{
			if (intent.Component == null && intent.Package != null && intent.Package != PackageName) {
				lock (otherApps)
					otherApps.Add (intent);
				AddLog ("service intent sent to " + intent.Package + ": " + intent);
				return null;
			}
			Post (() => {
				var service = ServiceFor (intent, true);
				lock (services)
					started.Add (service);
				service.OnStartCommand (intent, 0, Interlocked.Increment (ref startId));
			});
			return new ComponentName (intent.Component);
		}

		/// <summary>Context.BindService: on the UI thread after the call (unless unbound before), OnCreate (with
		/// AutoCreate), OnBind, then the connection's OnServiceConnected with the binder.</summary>
		internal static bool BindService (Intent intent, IServiceConnection connection, Bind flags)
		{
			lock (services)
				bindings.Add ((connection, null));
			Post (() => {
				lock (services)
					if (!bindings.Contains ((connection, null)))
						return;
				var service = ServiceFor (intent, (flags & Bind.AutoCreate) != 0);
				if (service == null)
					return;
				lock (services) {
					int i = bindings.IndexOf ((connection, null));
					if (i < 0)
						return;
					bindings [i] = (connection, service);
				}
				connection.OnServiceConnected (new ComponentName (service.GetType ()), service.OnBind (intent));
			});
			return true;
		}

		internal static void UnbindService (IServiceConnection connection)
		{
			Service service;
			lock (services) {
				var i = bindings.FindIndex (b => b.Connection == connection);
				if (i < 0)
					throw new ArgumentException ("Service not registered: " + connection);
				service = bindings [i].Service;
				bindings.RemoveAt (i);
			}
			if (service != null)
				Post (() => StopIfUnused (service));
		}

		internal static void StopService (Service service)
		{
			lock (services)
				started.Remove (service);
			Post (() => StopIfUnused (service));
		}

		static void StopIfUnused (Service service)
		{
			lock (services) {
				if (!services.Contains (service) || started.Contains (service) || bindings.Any (b => b.Service == service))
					return;
				services.Remove (service);
			}
			service.OnDestroy ();
			Handler worker;
			lock (workers)
				if (workers.Remove (service, out worker))
					worker.Looper.Quit ();
		}

		/// <summary>A service's worker thread (IntentService's), with its own looper.</summary>
		internal static Handler Worker (Service service)
		{
			lock (workers) {
				if (!workers.TryGetValue (service, out var handler)) {
					Looper looper = null;
					using (var ready = new ManualResetEventSlim ()) {
						new Thread (() => {
							Looper.Prepare ();
							looper = Looper.MyLooper ();
							ready.Set ();
							Looper.Loop ();
						}) { IsBackground = true, Name = service.GetType ().Name }.Start ();
						ready.Wait ();
					}
					workers [service] = handler = new Handler (looper);
				}
				return handler;
			}
		}

		// ---- the screen as text ----

		/// <summary>The state the host shows: activity stack, action bar, dialogs, notifications, alarms,
		/// browser and picker. The views of the top activity are the view stand-in's to print.</summary>
		public static string Describe () => RunOnUi (() => {
			var text = new StringBuilder ();
			text.AppendLine ("activities: " + string.Join (" > ", Activities.Select (a => a.GetType ().Name + " (" + a.State.ToString ().ToLowerInvariant () + ")")));
			var bar = Current?.ActionBar;
			if (bar != null && bar.TabCount > 0)
				text.AppendLine ("tabs: " + string.Join (" ", bar.Tabs.Select (t => t == bar.SelectedTab ? "[" + t.Position + "*]" : "[" + t.Position + "]")));
			foreach (var dialog in Dialogs) {
				if (dialog is ProgressDialog progress)
					text.AppendLine ("progress: " + progress.Message + (progress.Style == ProgressDialogStyle.Horizontal ? " " + progress.Progress + "/" + progress.Max : ""));
				else if (dialog is AlertDialog alert)
					text.AppendLine ("dialog: " + alert.Title + " | " + alert.Message + " | " + string.Join (" ", alert.Buttons.Select (b => "[" + b.Text + "]")));
				else
					text.AppendLine ("dialog: " + dialog.GetType ().Name);
			}
			foreach (var n in Notifications)
				text.AppendLine ("notification " + n.Id + ": " + n.Notification.ContentTitle + " | " + n.Notification.ContentText);
			var alarms = Alarms;
			for (int i = 0; i < alarms.Count; i++)
				text.AppendLine ("alarm " + i + ": " + DateTimeOffset.FromUnixTimeMilliseconds (alarms [i].TriggerAtMillis).ToString ("u")
					+ (alarms [i].IntervalMillis > 0 ? " every " + TimeSpan.FromMilliseconds (alarms [i].IntervalMillis) : "") + " " + alarms [i].Operation.Intent);
			if (browser.Count > 0)
				text.AppendLine ("browser: " + BrowserHistory.Last ());
			if (PendingPick != null)
				text.AppendLine ("picker: " + (PendingPick.Value.Intent.Type ?? "*/*"));
			foreach (var crash in Crashes)
				text.AppendLine ("crash: " + crash.GetType ().Name + ": " + crash.Message);
			return text.ToString ();
		});
	}
}
