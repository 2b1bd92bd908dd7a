using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// Container for the paging and search filters; only the nested classes are data contracts.
    /// </summary>
    public class Filters
    {

		/// <summary>
		/// Base paging window shared by every filter; subclasses inherit these members.
		/// </summary>
		[DataContract]
		public class GenericFilter
		{
			/// <summary>
			/// The size of the result set/window
			/// </summary>
			[DataMember]
			public int			WindowSize;

			/// <summary>
			/// The offset where the data from the set should start
			/// </summary>
			[DataMember]
			public int			WindowOffset;

			/// <summary>
			/// A switch to remove the filtering on result set size.
			/// </summary>
			[DataMember]
			public bool			NoWindowFilter;
		}

		[DataContract]
		[KnownType ( typeof ( GenericFilter ) )]
		public class MeasurementsFilter :GenericFilter
		{
			/// <summary>
			/// Users starts as an empty list so callers can add ids without a null check; a
			/// deserialized instance may still hold null if the payload omits it.
			/// </summary>
			public MeasurementsFilter()
			{
				Users	= new List<int>();
			}
		
			/// <summary>
			/// The users/devices from which the measurements should come. Account for group data sharing situations
			/// </summary>
			[DataMember]
			public List<int>	Users;

			/// <summary>
			/// The start date of the data.
			/// </summary>
			[DataMember]
			public string		StartDate;

			/// <summary>
			/// The end date of the data.
			/// </summary>
			[DataMember]
			public string		EndDate;
			
			/// <summary>
			/// A way to filter by subtype
			/// </summary>
			[DataMember]
			public byte?		MeasurementSubtype;

			/// <summary>
			/// A way to filter on type
			/// </summary>
			[DataMember]
			public byte?		MeasurementType;

			/// <summary>
			/// Nullable like the other type filters, where null means this criterion is not
			/// applied.
			/// </summary>
			[DataMember]
			public byte?		GoalType;

		}


		[DataContract]
		[KnownType ( typeof ( GenericFilter ) )]
		public class GroupFilter :GenericFilter
		{

			[DataMember]
			public string		TheString;

			[DataMember]
			public byte				CallerApp;

			[DataMember]
			public byte				IsPublic;

			/// <summary>
			/// Not created by default, so null unless set.
			/// </summary>
			[DataMember]
			public List<byte>		GoalTypes;
		}


		[DataContract]
		[KnownType ( typeof ( GenericFilter ) )]
		public class ProfileFilter :GenericFilter
		{
			/// <summary>
			/// Free-text search term.
			/// </summary>
			[DataMember]
			public string				TheString;

			[DataMember]
			public byte					CallerApp;

			/// <summary>
			/// Result sets exclude the specified user
			/// </summary>
			[DataMember]
			public int					ExcludedUserID;
		}

		[DataContract]
		[KnownType ( typeof ( GenericFilter ) )]
		public class BoardMsgFilter :GenericFilter
		{
			[DataMember]
			public int				GroupId;
		}

		[DataContract]
		[KnownType ( typeof ( GenericFilter ) )]
		public class NotificationsFilter : GenericFilter
		{
			[DataMember]
			public int				UserId;

			[DataMember]
			public string			LastSyncTime;

			[DataMember]
			public byte				CallerApp;

		}
	}
}
