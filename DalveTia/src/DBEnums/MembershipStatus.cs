using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	///<summary>
	///Membership status map
	///</summary> 
	public enum MembershipStatus : byte
	{

		///<summary>
		///Not a member: the user looks at a public team.
		///</summary> 
		Public = 0,

		///<summary>
		///This is the default before the inviter acts.
		///</summary> 
		Requested = 1,

		///<summary>
		///The membership has been confirmed.
		///</summary> 
		Confirmed = 2,

		///<summary>
		///Special case.
		///</summary>
		Banned = 3,

		///<summary>
		///Special case.
		///</summary>
		Admin = 4,

		///<summary>
		///Client invites friends to join.
		///</summary>
		Invited = 5,

		///<summary>
		///after creating group this the status
		///</summary>
		Creator = 6
	}
}
