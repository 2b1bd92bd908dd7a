// Stand-in host seam of Android.Bluetooth.BluetoothAdapter: which simulated devices are in radio range (the host's
// part, not the app's). Bluetooth is switched off and on through the adapter's own Disable() and Enable().
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
	public sealed partial class BluetoothAdapter
	{
		// A band and a scale lie in range until the host says otherwise.
		private List<SimulatedDevice> inRange = new List<SimulatedDevice> { new SimulatedBand(), new SimulatedScale() };

		public List<SimulatedDevice> DevicesInRange()
		{
			lock (sync) {
				return new List<SimulatedDevice>(inRange);
			}
		}

		/// <summary>Puts exactly these devices in range; links to devices no longer in range are lost.</summary>
		public void SetDevicesInRange(params SimulatedDevice[] devices)
		{
			List<BluetoothGatt> lost;
			lock (sync) {
				inRange = new List<SimulatedDevice>(devices);
				lost = links.Where(l => !inRange.Any(d => d.Address == l.Device.Address)).ToList();
			}
			foreach (BluetoothGatt gatt in lost) {
				gatt.Drop(GattStatus.Failure);
			}
		}
	}
}
