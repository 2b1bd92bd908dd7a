/*
 * Splits the calendar into Sunday-based seven-day weeks for a date picker, covering the week of a
 * registration date up to the current week. It also finds where a date sits within a week.
 */
using System;
using System.Collections.Generic;

namespace DalveTia
{
    public class DatePickerWeek
    {
        public List<DateTime> days;

        public DatePickerWeek(DateTime startOfWeek){
            this.days = new List<DateTime> ();
            days.Add (startOfWeek);
            days.Add (startOfWeek.AddDays (1));
            days.Add (startOfWeek.AddDays (2));
            days.Add (startOfWeek.AddDays (3));
            days.Add (startOfWeek.AddDays (4));
            days.Add (startOfWeek.AddDays (5));
            days.Add (startOfWeek.AddDays (6));
                
        }

        /// <summary>
        /// DayOfWeek counts Sunday as 0, so a Wednesday steps back 3 days to Sunday; the time of
        /// day is kept.
        /// </summary>
        public static DateTime StartOfWeek(DateTime inputDate){
            int dayOfWeek = -(int)inputDate.DayOfWeek;
            return inputDate.AddDays(dayOfWeek);
        }

        public static List<DatePickerWeek> GetDatePickerWeeks(DateTime registrationDate){
            var weeks = new List<DatePickerWeek>();

            var date = StartOfWeek(registrationDate);

            // Always adds at least one week, even for a future date, then repeats while the next
            // Sunday is on or before today.
            do
            {
                weeks.Add(new DatePickerWeek(date));

                date = date.AddDays(7);
            }
            while (date.Year < DateTime.Today.Year || (date.Year == DateTime.Today.Year && date.DayOfYear <= DateTime.Today.DayOfYear));

            return weeks;
        }

        public static int GetDayPosition(DateTime date, DatePickerWeek week)
        {
            // Compares dates only, ignoring time; returns -1 if the date is not in the week.
            return week.days.FindIndex (dt => DateTime.Compare (date.Date, dt.Date) == 0);
        }
    }
}
