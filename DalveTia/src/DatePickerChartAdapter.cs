/*
 * Pages through weeks counted from the user's registration date, with one DatePickerChartFragment
 * per week. The constructor turns the stored registration date into local time and builds the week
 * list with DatePickerWeek.GetDatePickerWeeks. GetItem creates fragments lazily and caches them by
 * pager position in fragmentsDict, so refreshClickDay can later reach every fragment it created.
 * Refresh rebuilds the week list from the same date and tells the pager the data changed.
 */
using System;
using Android.App;
using Android.Support.V13.App;
using System.Collections.Generic;
using Android.Support.V4.View;
using System.Globalization;
using Android.Content;
using System.Linq;

namespace DalveTia
{
	public class DatePickerChartAdapter : FragmentStatePagerAdapter
	{
		DateTime registrationDate;

		public List<DatePickerWeek> datePickerWeeks;

		Dictionary<int, DatePickerChartFragment> fragmentsDict;

		public int numberOfWeeks;

		Context parent;

		public DatePickerChartAdapter (FragmentManager fm, Context context) : base (fm)
		{
			this.parent = context;


			// An exact parse in the server format with the invariant culture is tried first. If it
			// fails, Converter.parseDateTimeFromString is used instead. Either result is then
			// converted to local time.
			if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, 
				UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out 
				   this.registrationDate))
				this.registrationDate = this.registrationDate.ToLocalTime ();
			else {
				this.registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
				this.registrationDate = this.registrationDate.ToLocalTime ();
			}


			this.datePickerWeeks = DatePickerWeek.GetDatePickerWeeks (this.registrationDate);

			this.numberOfWeeks = this.datePickerWeeks.Count ();

			this.fragmentsDict = new Dictionary<int, DatePickerChartFragment> ();
		}

		public override int Count 
		{
			get 
			{

				return this.datePickerWeeks.Count();
			}
		}

		public override Android.App.Fragment GetItem (int position)
		{
			DatePickerChartFragment fragment = this.getFragment (position);
			if (fragment != null) {
				return fragment;
			} else {
				fragment = new DatePickerChartFragment(this.datePickerWeeks[position], this.parent);
				// Rendering is forced only when today falls before the local registration day, for
				// example when time zones shift the registration into tomorrow.
				if (DateTime.Today < this.registrationDate.Date) {
					fragment.forceRender = true;
				} else {
					fragment.forceRender = false;
				}
				// getFragment just returned null for this position, so the key is absent and Add
				// cannot meet a duplicate.
				this.fragmentsDict.Add (position, fragment);
				return fragment;
			};
		}

		public void Refresh()
		{
			this.datePickerWeeks = DatePickerWeek.GetDatePickerWeeks (this.registrationDate);
			this.numberOfWeeks = this.datePickerWeeks.Count ();
			this.NotifyDataSetChanged ();
		}

		/// <summary>
		/// Linear scan over the cache; returns null when the position has no fragment yet.
		/// </summary>
		public DatePickerChartFragment getFragment(int key)
		{
			foreach(KeyValuePair<int, DatePickerChartFragment> pair in fragmentsDict) 
			{
				if (pair.Key == key) {
					return pair.Value;
				}
			}
			return null;
		}

		public void refreshClickDay()
		{
			foreach(KeyValuePair<int, DatePickerChartFragment> pair in fragmentsDict) 
			{
				DatePickerChartFragment fragment = pair.Value;
				// Skips fragments that are no longer attached, so only fragments currently added
				// get the day refresh.
				if (fragment != null && fragment.IsAdded) {
					fragment.refreshClickDay ();
				}
			}
		}
	}
}
