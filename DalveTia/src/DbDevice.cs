/*
 * Table row for a device: auto-numbered id, type id, code string and active flag.
 */
using SQLite;

namespace DalveTia
{
	public class DbDevice
	{
		public DbDevice ()
		{
			
		}
		[PrimaryKey, AutoIncrement]
		public int DeviceId {get; set;}
		public int DeviceTypeId {get; set;}
		public string DeviceCode {get; set;}
		public bool IsActive {get; set;}
		
	}
}
