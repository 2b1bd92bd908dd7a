/*
 * SQLite row model for a notification message. Its column attributes are read by the SQLite
 * library to build the table.
 */
namespace ObbeTec
{
	using System;

	public class DbNotificationMessage
	{
		#region public properties

        /// <summary>
        /// Local auto-increment key, separate from NotificationID below.
        /// </summary>
        [SQLite.PrimaryKey , SQLite.AutoIncrement]
		public Int32 NotifId { get; set; }
		
        public string TimeText { get; set; }

		/// <summary>
		/// Indexed and nullable, so rows without an ID can still be stored and looked up.
		/// </summary>
		[SQLite.Indexed]
		public Int64? NotificationID { get; set; }

        public string AddedOn { get; set; }

		public String Text { get; set; }

        public Int32 NotificationTypeID { get; set; }

        public string CallbackParams { get; set; }
		
        public string Thumbnail { get; set; }

		public Int32? PosterUserID { get; set; }

		public Int32? PosterPopulationID { get; set; }
		
        public Int32? PosterPharmacyID { get; set; }
		
        public Int32? TargetUserID { get; set; }
		
        public Int32? TargetPopulationID { get; set; }
		
        public Boolean? TargetPopulationAdmins { get; set; }
		
        public Boolean TargetAll { get; set; }
		
        public byte? TargetApp { get; set; }
		
        public string Title { get; set; }
		
        public Boolean? IsRead { get; set; }

		public Boolean? IsDeleted { get; set; }
		#endregion
	}
}
