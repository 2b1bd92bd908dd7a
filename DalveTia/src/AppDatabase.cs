/*
 * Defines two SQLite row types. Each has an integer primary key that the database assigns on
 * insert. DbFriend holds a friend's profile text, a thumbnail and an optional score and
 * relationship. DbNotification holds a notification's text, type, callback parameters and nullable
 * poster and target ids.
 */
using Android.Content;
using GalriVel;
using SQLite;
using Android.Util;

namespace DalveTia
{
	public class DbFriend
	{
		public DbFriend () {}
		/// <summary>
		/// FriendId is the local row key and is filled in on insert, so it is separate from the
		/// friend's UserId.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int FriendId { get; set; }
		public int UserId { get; set; }
		public string ProfileName { get; set; }
		public string About { get; set; }
		public string UserPicThumbnail { get; set; }
		public decimal? Score { get; set; }
		public byte? RelationshipToUser { get; set; }
	}

	public class DbNotification
	{
		public DbNotification () {}
		[PrimaryKey, AutoIncrement]
		public int NotifId { get; set; }
		public string TimeText { get; set; }
		/// <summary>
		/// NotificationID is nullable and distinct from NotifId, the local auto-incremented row
		/// key.
		/// </summary>
		public long? NotificationID { get; set; }
		public string AddedOn { get; set; }
		public string Text { get; set; }
		public int NotificationTypeID { get; set; }
		public string CallbackParams { get; set; }
		public string Thumbnail { get; set; }
		public int? PosterUserID { get; set; }
		public int? PosterPopulationID { get; set; }
		public int? PosterPharmacyID { get; set; }
		public int? TargetUserID { get; set; }
		public int? TargetPopulationID { get; set; }
		public bool? TargetPopulationAdmins { get; set; }
		public bool TargetAll { get; set; }
		public byte? TargetApp { get; set; }
	}
}
