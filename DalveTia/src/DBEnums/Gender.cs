using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	/// <summary>
	/// Gender.
	/// </summary> 
	public enum Gender : byte
	{

		/// <summary>
		/// Male gender
		/// </summary> 
		Male = 1,

		/// <summary>
		/// Female gender
		/// </summary> 
		Female = 2
	};
}
