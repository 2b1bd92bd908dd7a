namespace DalveTia
{
	public static class StepCounterSettingsHelper
	{
		/// <summary>
		/// The steps the phone's step counter counted today.
		/// </summary>
		public static int CurrentDaySteps { get; set; }
	}
}
