/*
 * A single measurement row in the nutrition history list: it reports itself as not a header and
 * uses InputTime as its start, along with the icon, colour and text shown for it.
 */
using System;
using DalveTia.Models;

namespace DalveTia.Models
{
    public class NutritionHistoryItem : INutritionHistoryItem
    {
        public NutritionHistoryItem ()
        {
        }

        #region Properties

        public DateTime InputTime { get; set; }

        public DBEnums.MeasureSubtype SubType { get; set; }

        public int IconId { get; set; }

		public int Color { get; set; }

        public string ValueString { get; set; }

        #endregion

        #region Methods

        public bool IsHeader()
        {
            return false;
        }

        public DateTime GetMeasurementStart()
        {
            return InputTime;
        }

        #endregion

    }
}
