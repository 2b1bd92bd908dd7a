namespace DalveTia
{
	public static class StaticHelper
	{
		/// <summary>
		/// The sleep levels of a sleep reading's subtype: few movements are deep sleep, many are
		/// awake.
		/// </summary>
		public enum SleepTypeEnum
		{
			Awake = DBEnums.MeasureSubtype.Light,
			LightSleep = DBEnums.MeasureSubtype.Medium,
			DeepSleep = DBEnums.MeasureSubtype.Deep
		}
	}
}
