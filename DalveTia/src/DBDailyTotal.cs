/*
 * SQLite row holding a float daily total with a measurement type id and a date; DailyTotalId is
 * assigned on insert.
 */
using SQLite;
using System;

namespace DalveTia
{
    public class DBDailyTotal
    {
        public DBDailyTotal() {}

        [PrimaryKey, AutoIncrement]
        public int DailyTotalId
        { get; set; }
        public float DailyTotal
        { get; set; }
        public int MeasurementTypeId
        { get; set; }
        public DateTime Date
        { get; set; }
    }
}
