using SQLite;

namespace DalveTia
{
	/// <summary>
	/// Database entity mapping a device code to its MAC address.
	/// </summary>
	public class DbDeviceCodeAddress
	{
		/// <summary>
		/// Surrogate key that SQLite assigns on insert. Nothing here stops two rows from sharing a
		/// DeviceCode.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string DeviceCode { get; set; }
		public string DeviceMacAdress { get; set; }
	}
}
