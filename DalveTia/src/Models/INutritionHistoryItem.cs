/*
 * Items report whether they are headers and give their measurement start time.
 */
using System;

namespace DalveTia.Models
{
	public interface INutritionHistoryItem
	{
		bool IsHeader();
		DateTime GetMeasurementStart();
	}
}
