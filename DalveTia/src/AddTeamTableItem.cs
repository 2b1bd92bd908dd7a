/*
 * Holds one team row: its name, its picture, the goal type numbers that choose its icons, and
 * whether its join button shows.
 */
using System.Collections.Generic;

using GalriVel;
using static GalriVel.Filters;

namespace DalveTia
{
    public class AddTeamTableItem
    {

        public AddTeamTableItem()
        {
        }

        public AddTeamTableItem(string heading)
        {
            Heading = heading;
        }

        public string Heading { get; set; }
        public string ImageResource { get; set; }
        public List<byte> GoalSettings { get; set; }
		public bool ShouldAddButtonBeSeen { get; set; }
    }
}
