using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	///<summary>
	///Friendship status map
	///</summary> 
	public enum FriendshipStatus : byte
	{

		///<summary>
		///This is the default before the inviter acts.
		///</summary> 
		Requested = 1,

		///<summary>
		///The friendship has been confirmed.
		///</summary> 
		Confirmed = 2,

		///<summary>
		///This happens when either the inviter or invitee ignores the invitation or one has Blocked the other. Can be used as a black list as well.
		///</summary> 
		Ignored = 3
	};
}
