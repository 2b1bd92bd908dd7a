/*
 * A section header in the same nutrition history list: IsHeader returns true and its start is
 * InputTime, and it carries a subtype and text but no icon or colour.
 */
using System;
using DalveTia.Models;

namespace DalveTia.Models
{
	public class NutritionSectionItem : INutritionHistoryItem
	{
		public NutritionSectionItem ()
		{
		}

		#region Properties

		public DBEnums.MeasureSubtype SubType { get; set; }

		public DateTime InputTime { get; set; }

		public string ValueString { get; set; }

		#endregion

		#region Methods

		public bool IsHeader()
		{
			return true;
		}

		public DateTime GetMeasurementStart()
		{
			return InputTime;
		}

		#endregion

	}
}
