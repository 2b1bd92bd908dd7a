/*
 * Carries one notification as a data contract, in which data-contract serializers read and write
 * only the members marked DataMember. The nullable types let IDs, targets, flags and read state be
 * absent.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
	[DataContract]
	public class NotificationMessage
	{
		public NotificationMessage()
		{
		}

		[DataMember]
		public string TimeText { get; set; }

		[DataMember]
		public long? NotificationID { get; set; }

		[DataMember]
		public string AddedOn { get; set; }

		[DataMember]
		public string Text { get; set; }

		/// <summary>
		/// This is a plain int, so a member missing from the input stays 0, and ConvertMessageType
		/// would map 0 to its fallback.
		/// </summary>
		[DataMember]
		public int NotificationTypeID { get; set; }

		[DataMember]
		public string CallbackParams { get; set; }

		[DataMember]
		public string Thumbnail { get; set; }

		[DataMember]
		public int? PosterUserID { get; set; }

		[DataMember]
		public int? PosterPopulationID { get; set; }

		[DataMember]
		public int? PosterPharmacyID { get; set; }

		[DataMember]
		public int? TargetUserID { get; set; }

		[DataMember]
		public int? TargetPopulationID { get; set; }

		[DataMember]
		public  bool? TargetPopulationAdmins { get; set; }

		[DataMember]
		public bool TargetAll { get; set; }

		[DataMember]
		public byte? TargetApp { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public bool? IsRead { get; set; }
	}
}
