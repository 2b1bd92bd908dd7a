// Stand-in for Android.Content.Context (Xamarin.Android): the members issue 4 calls: the Bluetooth system service,
// shared preferences (kept in memory here), and broadcasts delivered to registered receivers on the main looper.
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public abstract partial class Context
	{
		public const string BluetoothService = "bluetooth";

		private static readonly Dictionary<string, ISharedPreferences> preferences = new Dictionary<string, ISharedPreferences>();
		private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			return name == BluetoothService ? new Android.Bluetooth.BluetoothManager() : null;
		}

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			lock (preferences) {
				ISharedPreferences found;
				if (!preferences.TryGetValue(name, out found)) {
					preferences[name] = found = new MemorySharedPreferences();
				}
				return found;
			}
		}

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers) {
				receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
			}
			return null;
		}

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers) {
				receivers.RemoveAll(r => r.Key == receiver);
			}
		}

		public virtual void SendBroadcast(Intent intent)
		{
			List<KeyValuePair<BroadcastReceiver, IntentFilter>> matching;
			lock (receivers) {
				matching = receivers.FindAll(r => r.Value.HasAction(intent.Action));
			}
			foreach (var receiver in matching) {
				new Handler(Looper.MainLooper).Post(() => receiver.Key.OnReceive(this, intent));
			}
		}
	}
}
