/*
 * Table row for a population group: its name, description, member count, contact and location
 * fields, and flags for visibility, message board locking and member approval.
 */
using SQLite;

namespace DalveTia
{
	public class DbPopulation
	{
		public DbPopulation ()
		{

		}

        [PrimaryKey, AutoIncrement]
        public int PopulationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int? ContactInfoId { get; set; }

        /// <summary>
        /// Held as a string, not a DateTime, so any parsing or ordering by date happens outside
        /// this class.
        /// </summary>
        public string DateCreated { get; set; }

        public int MemberCount { get; set; }

        public int? PopulationPicId { get; set; }

        /// <summary>
        /// The thumbnail image bytes are stored inline in the row, while PopulationPicId is a
        /// separate nullable id.
        /// </summary>
        public byte[] PopulationPicThumbnail { get; set; }

        public int? PopulationAppId { get; set; }

        public bool IsPublic { get; set; }

        public int? AdminId { get; set; }

        public bool MsgBoardLocked { get; set; }

        public bool ApproveMembers { get; set; }

        public string PhoneNo1 { get; set; }

        public string PhoneNo2 { get; set; }

        public string PhoneNo3 { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public decimal? GPSLattitude { get; set; }

        public decimal? GPSLongitude { get; set; }

        public int? LocationId { get; set; }
        
        public string City { get; set; }

        public string State { get; set; }
	}
}
