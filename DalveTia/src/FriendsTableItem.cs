namespace DalveTia
{
	/// <summary>
	/// One row of a friend or team-member list; ImageResource holds the picture name handed to
	/// DisplayImage and Percent the score already formatted, e.g. "76%".
	/// </summary>
	public class FriendsTableItem
	{
		public FriendsTableItem () { }

		public FriendsTableItem (string heading)
		{
			Heading = heading;
		}
		public string Heading { get; set; }
		public string SubHeading { get; set; }
		public string ImageResource { get; set; }
		public string Percent { get; set; }
	}
}
