namespace ObbeTec
{
	/// <summary>
	/// Local measurement type ids of the measurements that come from the server (Converter);
	/// they are the app's own DBEnums.MeasurementType numbers, so the local queries find them.
	/// </summary>
	public enum MeasurementType
	{
		MS_WATER = DBEnums.MeasurementType.Hydration,
		MS_SLEEP = DBEnums.MeasurementType.Sleep,
		MS_STEPS = DBEnums.MeasurementType.Steps,
		MS_CALORIES = DBEnums.MeasurementType.Calories,
		MS_FAT = DBEnums.MeasurementType.Fat,
		MS_BP_SISTOLIC = 11,
		MS_BP_PULSE = 12
	}

	/// <summary>
	/// Local measurement subtype ids of the measurements that come from the server (Converter).
	/// </summary>
	public enum MeasurementSubType
	{
		MST_AAC = 1,
		MST_BP = 2,
		MST_BIOELECTRICAL = 3,
		MST_NUTRITION = 4,
		MST_SLEEP_STEP_CAL = 5,
		MST_MANUAL = 6,
		MST_MCOACH = 7,
		MST_OMRON = 8,
		MST_SPO2 = 9
	}
}
