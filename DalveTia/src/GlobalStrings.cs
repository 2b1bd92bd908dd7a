namespace DalveTia
{
	public static class GlobalStrings
	{
		/// <summary>
		/// The daily reminder: its number is stored (UserDefaultsHelper.SetNotificationOption) and
		/// comes back as the reminder's NotificationId.
		/// </summary>
		public enum NotificationOption
		{
			Hydration = 100,
			Weight = 101,
			Both = 102
		}
	}
}
