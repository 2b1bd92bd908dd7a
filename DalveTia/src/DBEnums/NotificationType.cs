using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	///<summary>
	///Notification type map
	///</summary>
	public enum NotificationType
	{

		///<summary>
		///The background system information. Not visible to users.
		///</summary>
		SystemInfo = 1,

		///<summary>
		///The background group-related system information sent to admins only. Not visible to users.
		///</summary>
		AdminAlert = 2,

		///<summary>
		///Info message for the administrator. Will appear to an Admin only.
		///</summary>
		AdminInfo = 3,

		///<summary>
		///Anything with device
		///</summary>
		DeviceAlert = 4,
		/// <summary>
		/// Device information message; DeviceAlert covers alerts. Unlike most enums in this set,
		/// NotificationType is backed by int rather than byte, so its stored width differs from the
		/// others. Its values run from 1 to 10, so default(NotificationType) is 0, which is not a
		/// named member.
		/// </summary>
		DeviceInfo = 5,

		///<summary>
		///GroupSettings request to the group's administrator from someone to join the privateGroup.
		///</summary>
		JoinGroupRequest = 6,

		///<summary>
		///GroupSettings invitation from the administrator to someone
		///</summary>
		JoinGroupInvitation = 7,

		///<summary>
		///FriendNotification is notification send to a person to subscribe or to confirm or refuse friendship.
		///</summary> 
		FriendRequest = 8,

		///<summary>
		///Info from the backgound to the user that population average values have been updated.
		///</summary>
		PopulationUpdate = 9,

		///<summary>
		///Someone has joined a group.
		///</summary>
		JoinedGroup = 10
	}

}
