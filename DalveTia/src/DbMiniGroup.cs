/*
 * Describes one group record stored in a local SQLite table through sqlite-net attributes.
 */
using SQLite;

namespace DalveTia
{
    public class DbMiniGroup
    {
        /// <summary>
        /// SQLite assigns TeamId on insert, while GroupId carries no key or uniqueness attribute.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int TeamId { get; set; }
        public int GroupId { get; set; }
        public int AdminId { get; set; }
        public string Name { get; set; }
        public int MembersCount { get; set; }
        public string GroupPicThumbnail { get; set; }

        public string GoalTypes { get; set; }
        public bool IsMsgBoardLocked { get; set; }
    }
}
