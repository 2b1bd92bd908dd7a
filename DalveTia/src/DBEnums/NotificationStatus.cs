using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	///<summary>
	///Notification status map
	///</summary> 
	public enum NotificationStatus
	{

		///<summary>
		///Every new notification has this state by default.
		///</summary>
		New = 1,

		///<summary>
		///If the receipient has acknowledged it the server can set this status.
		///</summary>
		Accepted = 2,

		///<summary>
		///If the receipient has Confirmed the notification and reacted to it in any way, this status is applied.
		///</summary>
		Confirmed = 3,

		///<summary>
		///If the receipient has Declined the notification, this status is applied.
		///</summary>
		Declined = 4
	}
}
