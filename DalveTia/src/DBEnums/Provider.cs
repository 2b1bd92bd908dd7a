using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	/// <summary>
	/// Authentication provider enumeration
	/// </summary> 
	public enum Provider : byte
	{

		/// <summary>
		/// when signing with GoogleAccount 
		/// </summary>
		Google = 1,

		/// <summary>
		/// when signing with FacebookAccount 
		/// </summary>
		Facebook = 2,

		/// <summary>
		/// when signing with iCloudAccount 
		/// </summary>
		iCloud = 3,

		/// <summary>
		/// when signing with Dedicated email 
		/// </summary>
		Dedicated = 4
	};
}
