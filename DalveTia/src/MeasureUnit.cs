namespace DalveTia
{
	/// <summary>
	/// The unit of a stored measurement's value (DbMeasurement.MeasurementUnit): a step count, or
	/// a plain number (minutes, movements, calories, grams).
	/// </summary>
	public enum MeasureUnit : short
	{
		Number = 1,
		Step = 2
	}
}
