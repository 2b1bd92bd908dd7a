/*
 * SQLite row of three booleans flagging goal, user and measurement data as dirty; its key is
 * assigned on insert.
 */
using SQLite;

namespace DalveTia
{
	public class DBDirtyFlags
	{
		public DBDirtyFlags()
		{
		}

		[PrimaryKey, AutoIncrement]
		public int DirtyFlagId
		{
			get;
			set;
		}

		public bool IsGoalDirty
		{
			get;
			set;
		}

		public bool IsUserDirty
		{
			get;
			set;
		}

		public bool AreMeasurementsDirty
		{
			get;
			set;
		}
	}
}
