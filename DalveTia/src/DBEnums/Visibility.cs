using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	/// <summary>
	/// Visibility map
	/// </summary> 
	public enum Visibility : byte
	{

		/// <summary>
		/// Public visibility for anyone
		/// </summary>
		Public = 1,

		/// <summary>
		/// For ones who have ‘Accepted’ friends relation with the object owner
		/// </summary>
		FriendsOnly = 2,

		/// <summary>
		/// Private visibility for the owner only
		/// </summary>
		Private = 3
	};
}
