// Part of the Android stand-in (no Android type): the user's side of the host. It reads one command a line
// (tap, type, check, select, seek, back, menu, dialog, broadcast, notification, start, alarm, walk, stand, wait, screen),
// acts on the top activity's views through the UI thread as a touch would, waits until the app settles and
// returns the screen as text. The host runner is a loop over it, and tests drive the app through it too.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static partial class HostShell
	{
		/// <summary>The commands, one a line, as the host runner prints them for "help".</summary>
		public const string Help =
@"tap <view>                     tap a view (button, text, list item, ...); 'tap hud' taps the HUD
type <view> <text>             replace the text of an edit field (the rest of the line; ""..."" keeps spaces)
check <view> [on|off]          tap a check box, switch or radio button (on/off: only when not already so)
select <view> <position>       pick a spinner item, or page a pager to that position
swipe <view> <left|right>      swipe a pager to its next (left) or previous page, or a list item open
seek <view> <value>            drag a seek bar, scroll a number picker, set a time picker (hh:mm), or drag a ruler <value> px
back                           the back key
menu [<item>]                  list the options menu, or press its item ('home' for the action bar's home)
tab <n>                        select the action bar's tab n
dialog <button>                press the top dialog's positive|negative|neutral button, or the one with that text
broadcast <action> [extras]    the system sends a broadcast (or to one receiver: broadcast <receiver class> [extras])
notification <id>              tap a posted notification
start [<activity> [extras]]    the system starts an activity (class name; extras as key=value), or the launcher's;
                               start <address> [extras] opens an address (a deep link) as the browser would
alarm [n]                      fire alarm n (default 0)
pick <file>|cancel             choose a file in the open picker, or leave it
walk <steps>                   the user walks that many steps
stand <kg>                     the user stands on the scale, weighing that much (stand 0: steps off)
wait <ms>                      wait that long for background work, then until the app settles
screen                         print the screen
quit                           stop
<view>: the id name of a view (as in the layout, e.g. buttonLogin), looked up in the top dialog (a dialog
covers the window), else in the top activity's window, then its action bar's custom view; list[2] is item 2
of the list with id 'list', name@2 the view 'name' inside item 2 of a list. extras: key=value (true/false: bool, 12: int, 12L: long,
else string; key:string=12 etc. forces the type; ""..."" keeps spaces).";

		/// <summary>How long the app must stay quiet (no message posted to the UI thread) after a command.</summary>
		public static TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds (150);

		/// <summary>The longest the shell waits for the app to settle after a command.</summary>
		public static TimeSpan SettleTimeout { get; set; } = TimeSpan.FromSeconds (10);

		/// <summary>Runs one command line, waits until the app settles, and returns the screen as text.
		/// A command that names no view, button or item that is there throws CommandException (an ArgumentException);
		/// an exception the app throws while it handles the input is a crash, shown on the screen (as Host.Crashes).</summary>
		public static string Execute (string commandLine)
		{
			var line = (commandLine ?? "").Trim ();
			if (line.Length == 0 || line.StartsWith ("#"))
				return Screen ();
			int space = line.IndexOf (' ');
			var verb = (space < 0 ? line : line.Substring (0, space)).ToLowerInvariant ();
			var rest = space < 0 ? "" : line.Substring (space + 1).Trim ();
			var args = Split (rest);
			int busyBefore = BusyThreads ();
			string menuText = null;
			switch (verb) {
			case "screen":
				break;
			case "help":
				return Help + "\n";
			case "tap":
				Need (args, 1, "tap <view>");
				if (args [0] == "hud") {
					if (Hud.Status == null)
						throw new CommandException ("The HUD is not there");
					Crashing (() => Host.RunOnUi (() => Hud.Tap ()));
				} else
					Act (args [0], Tap);
				break;
			case "type":
				Need (args, 1, "type <view> <text>");
				var text = rest.Substring (rest.IndexOf (args [0], StringComparison.Ordinal) + args [0].Length).Trim ();
				if (text.Length >= 2 && text.StartsWith ("\"") && text.EndsWith ("\""))
					text = text.Substring (1, text.Length - 2);
				Act (args [0], v => Type (v, text));
				break;
			case "check":
				Need (args, 1, "check <view> [on|off]");
				Act (args [0], v => Check (v, args.Count > 1 ? args [1] : null));
				break;
			case "select":
				Need (args, 2, "select <view> <position>");
				Act (args [0], v => Select (v, Int (args [1])));
				break;
			case "seek":
				Need (args, 2, "seek <view> <value>");
				Act (args [0], v => Seek (v, args [1]));
				break;
			case "swipe":
				Need (args, 2, "swipe <view> <left|right>");
				if (args [1] != "left" && args [1] != "right")
					throw new CommandException ("Usage: swipe <view> <left|right>");
				Act (args [0], v => Swipe (v, args [1] == "right"));
				break;
			case "back":
				Crashing (() => { if (!Host.RunOnUi (() => Hud.Cancel ())) Host.Back (); });
				break;
			case "menu":
				menuText = Menu (args.Count > 0 ? args [0] : null);
				break;
			case "tab":
				Need (args, 1, "tab <n>");
				int tab = Int (args [0]);
				if (tab < 0 || tab >= (Host.Current?.ActionBar?.TabCount ?? 0))
					throw new CommandException ("No tab " + tab);
				Crashing (() => Host.SelectTab (tab));
				break;
			case "dialog":
				Need (args, 1, "dialog <positive|negative|neutral|button text>");
				PressDialog (rest);
				break;
			case "broadcast":
				Need (args, 1, "broadcast <action> [key=value ...]");
				var receiver = Host.App?.GetTypes ().FirstOrDefault (t => typeof (BroadcastReceiver).IsAssignableFrom (t) && (t.Name == args [0] || t.FullName == args [0]));
				Crashing (() => Host.Broadcast (Extras (receiver != null ? new Intent (Host.Application, receiver) : new Intent (args [0]), args.Skip (1))));
				break;
			case "notification":
				Need (args, 1, "notification <id>");
				int id = Int (args [0]);
				if (!Host.Notifications.Any (n => n.Id == id))
					throw new CommandException ("No notification " + id);
				Crashing (() => Host.TapNotification (id));
				break;
			case "start":
				if (args.Count == 0)
					Crashing (() => Host.StartMain ());
				else
					Crashing (() => Host.Start (Extras (args [0].Contains ("://") ? new Intent (Intent.ActionView, Android.Net.Uri.Parse (args [0]))
						: new Intent (Host.Application, ActivityType (args [0])), args.Skip (1))));
				break;
			case "alarm":
				int index = args.Count > 0 ? Int (args [0]) : 0;
				if (index < 0 || index >= Host.Alarms.Count)
					throw new CommandException ("No alarm " + index);
				Crashing (() => Host.FireAlarm (index));
				break;
			case "pick":
				Need (args, 1, "pick <file>|cancel");
				if (Host.PendingPick == null)
					throw new CommandException ("No picker is open");
				Crashing (() => { if (args [0] == "cancel") Host.CancelPick (); else Host.PickContent (string.Join (" ", args)); });
				break;
			case "walk":
				Need (args, 1, "walk <steps>");
				Crashing (() => Host.Walk (Int (args [0])));
				break;
			case "stand":
				Need (args, 1, "stand <kg>");
				if (!float.TryParse (args [0], NumberStyles.Float, CultureInfo.InvariantCulture, out float kg))
					throw new CommandException ("Usage: stand <kg>");
				Host.Stand (kg);
				break;
			case "wait":
				Need (args, 1, "wait <ms>");
				Thread.Sleep (Int (args [0]));
				break;
			default:
				throw new CommandException ("Unknown command \"" + verb + "\" (help lists them)");
			}
			Settle (busyBefore);
			return menuText == null ? Screen () : menuText + Screen ();
		}

		/// <summary>The screen as text: the activity stack, the top activity's visible views (ViewDump), its action
		/// bar's custom view and tabs, the dialogs with their views and buttons, the HUD, the toasts shown since
		/// the last screen, notifications, alarms, the browser's address, the picker and crashes.</summary>
		public static string Screen ()
		{
			var text = new StringBuilder ();
			var state = Host.Describe ().Split ('\n', StringSplitOptions.RemoveEmptyEntries).Select (l => l.TrimEnd ('\r')).ToList ();
			text.AppendLine (state [0]);
			Host.RunOnUi (() => {
				var top = Host.Current;
				if (top == null)
					return;
				text.AppendLine ("screen: " + top.GetType ().Name);
				var bar = top.ActionBar;
				if (bar != null && bar.IsShowing && bar.CustomView != null)
					foreach (var l in ViewDump.Lines (bar.CustomView))
						text.AppendLine ("  bar " + l);
				foreach (var l in ViewDump.Lines (top.Window.DecorView).Skip (1))
					text.AppendLine (l);
			});
			var dialogs = Host.Dialogs;
			var crashes = Host.Crashes;
			int index = 0, crash = 0;
			foreach (var l in state.Skip (1)) {
				if (l.StartsWith ("crash: ") && crash < crashes.Count) {
					var frames = (crashes [crash++].StackTrace ?? "").Split ('\n').Select (f => f.Trim ()).Where (f => f.Length > 0).ToList ();
					var frame = frames.FirstOrDefault (f => !f.StartsWith ("at System.") && !f.StartsWith ("at Microsoft.")) ?? frames.FirstOrDefault ();
					text.AppendLine (frame == null ? l : l + " (" + frame + ")");
					continue;
				}
				bool isDialog = l.StartsWith ("dialog: ") || l.StartsWith ("progress: ");
				var dialog = isDialog && index < dialogs.Count ? dialogs [index++] : null;
				if (dialog != null && !Host.ShownDialogs.Contains (dialog))
					continue;
				text.AppendLine (l);
				if (dialog?.ContentView != null)
					foreach (var v in Host.RunOnUi (() => ViewDump.Lines (dialog.ContentView)))
						text.AppendLine ("  " + v);
			}
			var services = Host.Services;
			if (services.Count > 0)
				text.AppendLine ("services: " + string.Join (" ", services.Select (s => s.GetType ().Name)));
			var hud = Hud.Status;
			if (hud != null)
				text.AppendLine ("hud: " + hud);
			foreach (var toast in Toast.TakeShown ())
				text.AppendLine ("toast: " + toast);
			return text.ToString ();
		}

		static int requests;

		/// <summary>Counts the app's HTTP requests in flight (HttpClient's activities), as background work to wait for.</summary>
		static readonly ActivityListener http = new ActivityListener {
			ShouldListenTo = source => source.Name == "System.Net.Http",
			Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
			ActivityStarted = activity => Interlocked.Increment (ref requests),
			ActivityStopped = activity => Interlocked.Decrement (ref requests),
		};

		static HostShell () => ActivitySource.AddActivityListener (http);

		/// <summary>Background work is waited for this long at most, unless an HTTP request is still in flight.</summary>
		public static TimeSpan WorkTimeout { get; set; } = TimeSpan.FromSeconds (3);

		/// <summary>The thread-pool threads running work items now.</summary>
		static int BusyThreads ()
		{
			ThreadPool.GetMaxThreads (out int max, out _);
			ThreadPool.GetAvailableThreads (out int available, out _);
			return max - available;
		}

		/// <summary>Waits until the app settles: the UI thread idle with nothing posted to it for Quiet, no HTTP request
		/// in flight, no work queued on the thread pool, and (for WorkTimeout at most) no more pool threads busy than
		/// before the command; SettleTimeout at most in all.</summary>
		public static void Settle () => Settle (BusyThreads () - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0));

		static void Settle (int busyBefore)
		{
			var looper = Looper.MainLooper;
			var start = DateTime.UtcNow;
			var end = start + SettleTimeout;
			while (DateTime.UtcNow < end) {
				looper.WaitIdle (end - DateTime.UtcNow);
				long posted = looper.Posted;
				Thread.Sleep (Quiet);
				if (looper.Posted == posted && looper.IsIdle && Volatile.Read (ref requests) <= 0 && ThreadPool.PendingWorkItemCount == 0
					&& (BusyThreads () <= busyBefore || DateTime.UtcNow - start > WorkTimeout))
					return;
			}
		}

		// ---- finding views ----

		/// <summary>A view named on the command line, with the list item it stands in (position -1 for none).</summary>
		sealed class Target
		{
			public View View;
			public AdapterView List;
			public int Position = -1;
		}

		static void Act (string name, Action<Target> action)
		{
			Crashing (() => Host.RunOnUi (() => {
				var target = Find (name);
				if (Hud.Blocks)
					throw new CommandException ("The HUD (\"" + Hud.Status + "\") covers the screen");
				action (target);
			}));
		}

		/// <summary>Runs the input; an exception the app throws is a crash (kept, as the UI thread keeps them),
		/// a wrong command (CommandException) is the caller's.</summary>
		static void Crashing (Action action)
		{
			try {
				action ();
			} catch (CommandException) {
				throw;
			} catch (Exception e) {
				var errors = Looper.MainLooper.Errors;
				lock (errors)
					errors.Add (e);
				Android.Util.Log.Error ("AndroidRuntime", "FATAL EXCEPTION: " + e);
			}
		}

		/// <summary>The views the user can reach: the top dialog's (a dialog is modal), else the window's and the
		/// action bar's.</summary>
		static IEnumerable<View> Roots ()
		{
			var dialog = Host.ShownDialogs.LastOrDefault ();
			if (dialog != null) {
				if (dialog.ContentView != null)
					yield return dialog.ContentView;
				yield break;
			}
			var top = Host.Current;
			if (top == null)
				yield break;
			yield return top.Window.DecorView;
			var bar = top.ActionBar;
			if (bar?.CustomView != null && bar.IsShowing)
				yield return bar.CustomView;
		}

		static Target Find (string name)
		{
			try {
				return FindShown (name);
			} catch (CommandException) when (Host.ShownDialogs.Count > 0) {
				throw new CommandException ("No view \"" + name + "\" in the dialog on the screen (a dialog covers the window)");
			}
		}

		static Target FindShown (string name)
		{
			int at = name.LastIndexOf ('@');
			int bracket = name.IndexOf ('[');
			if (bracket > 0 && name.EndsWith ("]")) {
				var listName = name.Substring (0, bracket);
				int position = Int (name.Substring (bracket + 1, name.Length - bracket - 2));
				var list = Shown ().Select (s => s.View).OfType<AdapterView> ().FirstOrDefault (v => ViewDump.IdName (v.Id) == listName)
					?? throw new CommandException ("No list \"" + listName + "\" on the screen");
				var item = list.ItemView (position) ?? throw new CommandException ("The list \"" + listName + "\" shows no item " + position);
				return new Target { View = item, List = list, Position = position };
			}
			if (at > 0) {
				var viewName = name.Substring (0, at);
				int position = Int (name.Substring (at + 1));
				var found = Shown ().FirstOrDefault (s => s.Position == position && ViewDump.IdName (s.View.Id) == viewName);
				if (found.View == null)
					throw new CommandException ("No view \"" + viewName + "\" in list item " + position + " on the screen");
				return new Target { View = found.View, List = found.List, Position = position };
			}
			var view = Shown ().FirstOrDefault (s => ViewDump.IdName (s.View.Id) == name);
			if (view.View == null)
				throw new CommandException ("No view \"" + name + "\" on the screen");
			return new Target { View = view.View, List = view.List, Position = view.Position };
		}

		/// <summary>The visible views, each with the list and item position it is part of.</summary>
		static IEnumerable<(View View, AdapterView List, int Position)> Shown ()
		{
			foreach (var root in Roots ().ToList ())
				foreach (var shown in Walk (root, null, -1))
					yield return shown;
		}

		static IEnumerable<(View View, AdapterView List, int Position)> Walk (View view, AdapterView list, int position)
		{
			if (view.Visibility != ViewStates.Visible)
				yield break;
			yield return (view, list, position);
			if (view is not ViewGroup group)
				yield break;
			var children = group.ShownChildren.ToList ();
			for (int i = 0; i < children.Count; i++) {
				if (group is AdapterView adapterView && group is not AbsSpinner) {
					foreach (var shown in Walk (children [i], adapterView, i))
						yield return shown;
				} else
					foreach (var shown in Walk (children [i], list, position))
						yield return shown;
			}
		}

		// ---- input ----

		/// <summary>A tap: the touch handler, else the click; unhandled, it goes to the enclosing list item or
		/// clickable parent, as Android's touch dispatch does.</summary>
		static void Tap (Target target)
		{
			var view = target.View;
			if (!view.Enabled)
				throw new CommandException ("The view \"" + ViewDump.IdName (view.Id) + "\" is disabled");
			for (var v = view; v != null; v = v.Parent) {
				if (target.List != null && v.Parent == target.List) {
					target.List.TapItem (target.Position);
					return;
				}
				if (Click (v))
					return;
			}
		}

		static bool Click (View view)
		{
			if (!view.Enabled)
				return false;
			if (view.HasTouchHandler) {
				long now = System.Environment.TickCount64;
				bool down = view.DispatchTouchEvent (MotionEvent.Obtain (now, now, MotionEventActions.Down, 0, 0, 0));
				bool up = view.DispatchTouchEvent (MotionEvent.Obtain (now, now + 100, MotionEventActions.Up, 0, 0, 0));
				return down || up;
			}
			return view.PerformClick ();
		}

		static void Type (Target target, string text)
		{
			if (target.View is not EditText edit)
				throw new CommandException ("The view \"" + ViewDump.IdName (target.View.Id) + "\" is no edit field");
			if (!edit.Enabled)
				throw new CommandException ("The view \"" + ViewDump.IdName (edit.Id) + "\" is disabled");
			edit.Text = text;
		}

		static void Check (Target target, string want)
		{
			if (target.View is not CompoundButton button)
				throw new CommandException ("The view \"" + ViewDump.IdName (target.View.Id) + "\" is no check box, switch or radio button");
			if (!button.Enabled)
				throw new CommandException ("The view \"" + ViewDump.IdName (button.Id) + "\" is disabled");
			if (want != null && button.Checked == (want == "on" || want == "true"))
				return;
			button.PerformClick ();
		}

		static void Select (Target target, int position)
		{
			switch (target.View) {
			case AbsSpinner spinner:
				if (position < 0 || position >= spinner.Count)
					throw new CommandException ("The spinner has no item " + position);
				spinner.SetSelection (position);
				break;
			case AdapterView list:
				if (position < 0 || position >= list.Count)
					throw new CommandException ("The list has no item " + position);
				list.SetSelection (position);
				break;
			case ViewPager pager:
				while (pager.CurrentItem != position) {
					int before = pager.CurrentItem;
					pager.SwipeByUser (position - before);
					if (pager.CurrentItem == before)
						throw new CommandException ("The pager has no page " + position);
				}
				break;
			default:
				throw new CommandException ("The view \"" + ViewDump.IdName (target.View.Id) + "\" is no spinner, list or pager");
			}
		}

		/// <summary>A swipe: a pager turns to the next page (left) or the previous one (right); a list item opens.</summary>
		static void Swipe (Target target, bool toRight)
		{
			if (target.View is ViewPager pager)
				pager.SwipeByUser (toRight ? -1 : 1);
			else if (target.List == null || target.List.ItemView (target.Position) != target.View || !target.List.SwipeItem (target.Position, toRight))
				throw new CommandException ("Only a pager or the item of a list that takes swipes can be swiped");
		}

		static void Seek (Target target, string value)
		{
			switch (target.View) {
			case SeekBar seekBar:
				seekBar.SeekByUser (Int (value));
				break;
			case NumberPicker picker:
				picker.PickByUser (Int (value));
				break;
			case HorizontalScrollView ruler:
				// A ruler (a scroll view that reads drags): pressed at its left edge and dragged that many pixels right.
				long now = System.Environment.TickCount64;
				float x = Int (value);
				ruler.DispatchTouchEvent (MotionEvent.Obtain (now, now, MotionEventActions.Down, 0, 0, 0));
				ruler.DispatchTouchEvent (MotionEvent.Obtain (now, now + 50, MotionEventActions.Move, x, 0, 0));
				ruler.DispatchTouchEvent (MotionEvent.Obtain (now, now + 100, MotionEventActions.Up, x, 0, 0));
				break;
			case TimePicker time:
				var parts = value.Split (':');
				if (parts.Length != 2)
					throw new CommandException ("A time is hh:mm");
				time.CurrentHour = new Java.Lang.Integer (Int (parts [0]));
				time.CurrentMinute = new Java.Lang.Integer (Int (parts [1]));
				break;
			default:
				throw new CommandException ("The view \"" + ViewDump.IdName (target.View.Id) + "\" is no seek bar or picker");
			}
		}

		/// <summary>Opens the options menu; with an item name, presses it ("home": the action bar's home).</summary>
		static string Menu (string name)
		{
			if (Host.ShownDialogs.Count > 0 || Hud.Blocks)
				throw new CommandException ((Hud.Blocks ? "The HUD" : "A dialog") + " covers the screen");
			var menu = new OptionsMenu ();
			string listed = null;
			Crashing (() => {
				Host.ShowMenu (menu);
				listed = "menu:" + string.Concat (menu.Items.Where (i => i.IsVisible).Select (i => " [" + (ViewDump.IdName (i.ItemId) ?? "?") + " \"" + i.Title + "\"]")) + "\n";
			});
			if (name == null || listed == null)
				return listed;
			var item = name == "home" ? new OptionsMenuItem (Android.Resource.Id.Home, "home")
				: menu.Items.FirstOrDefault (i => i.IsVisible && ViewDump.IdName (i.ItemId) == name)
					?? throw new CommandException ("No menu item \"" + name + "\"");
			Crashing (() => Host.SelectMenuItem (item));
			return null;
		}

		static void PressDialog (string button)
		{
			var dialog = Host.ShownDialogs.OfType<AlertDialog> ().LastOrDefault () ?? throw new CommandException ("No dialog with buttons is open");
			DialogButtonType which;
			switch (button.ToLowerInvariant ()) {
			case "positive": which = DialogButtonType.Positive; break;
			case "negative": which = DialogButtonType.Negative; break;
			case "neutral": which = DialogButtonType.Neutral; break;
			default:
				var match = dialog.Buttons.Where (b => b.Text == button).ToList ();
				if (match.Count == 0)
					throw new CommandException ("The dialog has no button \"" + button + "\"");
				which = match [0].Which;
				break;
			}
			if (!dialog.Buttons.Any (b => b.Which == which))
				throw new CommandException ("The dialog has no " + button + " button");
			Crashing (() => Host.RunOnUi (() => dialog.Press (which)));
		}

		/// <summary>The AndroidHUD component's HUD, when the app brings it (its stand-in lives in its own assembly).</summary>
		static class Hud
		{
			static object Shared => System.Type.GetType ("AndroidHUD.AndHUD, AndroidHUD")?.GetProperty ("Shared")?.GetValue (null);

			static object Get (string property)
			{
				var hud = Shared;
				return hud?.GetType ().GetProperty (property).GetValue (hud);
			}

			static bool Call (string method)
			{
				var hud = Shared;
				try {
					return hud != null && Status != null && (bool)hud.GetType ().GetMethod (method).Invoke (hud, null);
				} catch (System.Reflection.TargetInvocationException e) {
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
					throw;
				}
			}

			/// <summary>The HUD's text while it shows, else null.</summary>
			public static string Status => (string)Get ("Status");

			/// <summary>A HUD with a Clear or Black mask takes the taps meant for the screen.</summary>
			public static bool Blocks => Status != null && Get ("CurrentMaskType")?.ToString () != "None";

			public static bool Tap () => Call ("Tap");

			public static bool Cancel () => Call ("Cancel");
		}

		// ---- arguments ----

		/// <summary>A command that names no view, button, item or value that is there (the caller's mistake, not the app's).</summary>
		public sealed class CommandException : ArgumentException
		{
			public CommandException (string message) : base (message)
			{
			}
		}

		static Type ActivityType (string name)
		{
			var type = Host.App?.GetTypes ().FirstOrDefault (t => typeof (Activity).IsAssignableFrom (t) && (t.Name == name || t.FullName == name));
			return type ?? throw new CommandException ("The app has no activity \"" + name + "\"");
		}

		/// <summary>Puts key=value extras on the intent: true/false a bool, 12 an int, 12L a long, else a string;
		/// key:type=value (string, int, long, bool) forces the type.</summary>
		public static Intent Extras (Intent intent, IEnumerable<string> pairs)
		{
			foreach (var pair in pairs) {
				int eq = pair.IndexOf ('=');
				if (eq <= 0)
					throw new CommandException ("An extra is key=value: " + pair);
				var key = pair.Substring (0, eq);
				var value = pair.Substring (eq + 1);
				string type = null;
				int colon = key.IndexOf (':');
				if (colon > 0) {
					type = key.Substring (colon + 1);
					key = key.Substring (0, colon);
				}
				if (type == null)
					type = value == "true" || value == "false" ? "bool"
						: int.TryParse (value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _) ? "int"
						: value.EndsWith ("L") && long.TryParse (value.TrimEnd ('L'), NumberStyles.Integer, CultureInfo.InvariantCulture, out _) ? "long"
						: "string";
				switch (type) {
				case "string": intent.PutExtra (key, value); break;
				case "int": intent.PutExtra (key, Int (value)); break;
				case "long": intent.PutExtra (key, long.Parse (value.TrimEnd ('L'), CultureInfo.InvariantCulture)); break;
				case "bool": intent.PutExtra (key, bool.Parse (value)); break;
				default: throw new CommandException ("An extra's type is string, int, long or bool: " + pair);
				}
			}
			return intent;
		}

		/// <summary>Splits at spaces; "..." keeps spaces (and a key="a b" pair whole).</summary>
		static List<string> Split (string text)
		{
			var parts = new List<string> ();
			var current = new StringBuilder ();
			bool quoted = false, any = false;
			foreach (char c in text) {
				if (c == '"') {
					quoted = !quoted;
					any = true;
				} else if (c == ' ' && !quoted) {
					if (any)
						parts.Add (current.ToString ());
					current.Clear ();
					any = false;
				} else {
					current.Append (c);
					any = true;
				}
			}
			if (any)
				parts.Add (current.ToString ());
			return parts;
		}

		static void Need (List<string> args, int count, string usage)
		{
			if (args.Count < count)
				throw new CommandException ("Usage: " + usage);
		}

		static int Int (string value) => int.TryParse (value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n
			: throw new CommandException ("Not a number: " + value);
	}
}
