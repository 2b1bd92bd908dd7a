/*
 * Shows the nutrition entries logged on the selected day, either grouped into five fixed times of
 * day or grouped by food type, in a list backed by NutritionHistoryAdapter. Two tappable segments
 * switch between the views. Each handler repaints the toggle, clears the shared items list and
 * rebuilds it from DatabaseHelper queries, then hands it to the adapter through SetData. The
 * time-of-day build depends on SetDataInPeriod being called right after its section header is
 * added, because that method either removes the header or re-sorts the whole list. OnCreate
 * triggers the time-of-day view once the adapter exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DalveTia.Models;
using DalveTia.Adapters;
using Android.Graphics;

namespace DalveTia.Activities
{
    [Activity(Label = "NutritionHistoryActivity", Theme = "@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class NutritionHistoryActivity : BaseActivity
    {
        private ListView listview;
        /// <summary>
        /// Created once in OnCreate; both views refill the list and pass it through SetData instead
        /// of building a new adapter.
        /// </summary>
        private NutritionHistoryAdapter adapter;
        /// <summary>
        /// Shared with the adapter. The click handlers clear it first; the time-of-day handler then
        /// replaces it with a sorted copy (SetDataInPeriod), which reaches the adapter through SetData.
        /// </summary>
        private IList<INutritionHistoryItem> items = new List<INutritionHistoryItem>();
        /// <summary>
        /// The two segments of one sort toggle: each click handler paints its own segment as
        /// selected and the other as unselected, along with the label colours.
        /// </summary>
        private LinearLayout btnTime, btnType;
        private Button backBtn;
        private TextView timeLabel, typeLabel;

        /// <summary>
        /// Wires the controls, creates the adapter over the still-empty items list, and ends by
        /// simulating a tap on btnTime so the first screen is the time-of-day view.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.NutritionHistoryView);

            backBtn = (Button)FindViewById(Resource.Id.btnBackToDashBoard);
            backBtn.Click += BackToDashboard;

            btnTime = FindViewById<LinearLayout>(Resource.Id.btnTime);
            btnType = FindViewById<LinearLayout>(Resource.Id.btnType);
            timeLabel = FindViewById<TextView>(Resource.Id.timeLabel);
            typeLabel = FindViewById<TextView>(Resource.Id.typeLabel);

            btnTime.Click += OnBtnTimeClick;
            btnType.Click += OnBtnTypeClick;

            listview = FindViewById<ListView>(Resource.Id.lvNutrition);
            // The adapter must be assigned before the btnTime.PerformClick() below, because the
            // click handler only pushes data when adapter is not null.
            adapter = new NutritionHistoryAdapter(this, items);
            listview.Adapter = adapter;

            //init the listview with all meals of the day
            btnTime.PerformClick();
        }

        /// <summary>
        /// Builds the time-of-day view: Early Morning 00–04, Morning 04–11, Afternoon 11–17,
        /// Evening 17–22, Late Night 22–24. For each period it adds a header and then calls
        /// SetDataInPeriod, which appends that period's rows and re-sorts, or removes the header
        /// when the period is empty. For example, if the only entry is a fruit at 09:30, Early
        /// Morning is added and removed, Morning stays with its one row, and the last three headers
        /// are added and removed again.
        /// </summary>
        private void OnBtnTimeClick(object sender, EventArgs e)
        {
            // Both handlers append to the list, so without this clear a switch between views would
            // stack the new rows after the old ones.
            items.Clear();

            btnTime.Background = Resources.GetDrawable(Resource.Drawable.sort_selected_background);
            timeLabel.SetTextColor(Color.White);

            btnType.Background = Resources.GetDrawable(Resource.Drawable.sort_unselected_background);
            typeLabel.SetTextColor(Resources.GetColor(Resource.Color.darkgray));
            //add header

            var dateTime = MeasurementsHelper.selectingDate;
            // dateTime keeps the selected value as it is and goes to the query as the day, while
            // historyDate is midnight of that day and is the base for the period bounds. For a
            // selection at 14:20, the Afternoon bounds are 11:00 and 17:00 of the same day.
            var historyDate = MeasurementsHelper.selectingDate.Date;

            // Each header's InputTime is one second before its period starts (here 23:59:59 of the
            // previous day, for Morning 03:59:59). A sort on start time then puts the header just
            // ahead of its period's rows.
            var sectionHeader = new NutritionSectionItem { ValueString = "Early Morning", InputTime = historyDate.AddSeconds(-1) };
            items.Add(sectionHeader);
            SetDataInPeriod(dateTime, historyDate, historyDate.AddHours(4), sectionHeader);

            sectionHeader = new NutritionSectionItem { ValueString = "Morning", InputTime = historyDate.AddHours(4).AddSeconds(-1) };
            items.Add(sectionHeader);
            SetDataInPeriod(dateTime, historyDate.AddHours(4), historyDate.AddHours(11), sectionHeader);

            sectionHeader = new NutritionSectionItem { ValueString = "Afternoon", InputTime = historyDate.AddHours(11).AddSeconds(-1) };
            items.Add(sectionHeader);
            SetDataInPeriod(dateTime, historyDate.AddHours(11), historyDate.AddHours(17), sectionHeader);

            sectionHeader = new NutritionSectionItem { ValueString = "Evening", InputTime = historyDate.AddHours(17).AddSeconds(-1) };
            items.Add(sectionHeader);
            SetDataInPeriod(dateTime, historyDate.AddHours(17), historyDate.AddHours(22), sectionHeader);

            sectionHeader = new NutritionSectionItem { ValueString = "Late Night", InputTime = historyDate.AddHours(22).AddSeconds(-1) };
            items.Add(sectionHeader);
            // AddHours(24) is midnight at the start of the next day, which closes the last period.
            SetDataInPeriod(dateTime, historyDate.AddHours(22), historyDate.AddHours(24), sectionHeader);

            if (adapter != null)
            {
                adapter.SetData(items, showIcon: true);
            }
        }

        /// <summary>
        /// Precondition: sectionHeader is already in items, because the empty case removes it. Side
        /// effect: when any rows are found, items is reassigned to a new sorted list, so callers
        /// must read the field again afterwards and not keep an old reference.
        /// </summary>
        private void SetDataInPeriod(DateTime startDate, DateTime startTime, DateTime endTime, NutritionSectionItem sectionHeader)
        {
            // There is one query per subtype for the same window. The five counts together decide
            // whether the period is shown at all.
            var grainsData = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(startDate, DBEnums.MeasureSubtype.Grains, startTime, endTime);
            var fruitsData = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(startDate, DBEnums.MeasureSubtype.Fruits, startTime, endTime);
            var dairyData = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(startDate, DBEnums.MeasureSubtype.Dairy, startTime, endTime);
            var vegetablesData = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(startDate, DBEnums.MeasureSubtype.Vegetables, startTime, endTime);
            var proteinsData = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(startDate, DBEnums.MeasureSubtype.Proteins, startTime, endTime);
            //if there are no any of entries in the period, hide this period
            if(grainsData.Count == 0 && fruitsData.Count == 0 && dairyData.Count == 0 && vegetablesData.Count == 0 && proteinsData.Count == 0)
            {
                // When the period is empty, the header is dropped and the method returns without
                // sorting, so items keeps its current list.
                items.Remove(sectionHeader);
                return;
            }

            ////grain data
            foreach (DbMeasurement dataItem in grainsData)
            {
                // Grains and proteins always use "oz", whatever the amount; the stored value is
                // cast to float before GetFractionDisplay formats it.
                items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " oz", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Grains });
            }

            //fruit data
            foreach (DbMeasurement dataItem in fruitsData)
            {
                // The plural needs a value strictly greater than 1: 1.5 gives "cups", while 1 and
                // 0.5 both give "cup".
                if (dataItem.Value > 1)
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cups", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Fruits });

                }
                else
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cup", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Fruits });
                }
            }

            // dairy data
            foreach (DbMeasurement dataItem in dairyData)
            {
                if (dataItem.Value > 1)
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cups", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Dairy });

                }
                else
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cup", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Dairy });
                }
            }

            //vegetables data
            foreach (DbMeasurement dataItem in vegetablesData)
            {
                if (dataItem.Value > 1)
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cups", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Vegetables });

                }
                else
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cup", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Vegetables });
                }
            }

            // proteins data
            foreach (DbMeasurement dataItem in proteinsData)
            {
                items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " oz", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Proteins });
            }

            // The whole list is re-sorted, including earlier periods, and the result is a new
            // list. OrderBy is stable, so rows with the same start time keep their grains, fruits,
            // dairy, vegetables, proteins insertion order.
            items = items.OrderBy(item => { return item.GetMeasurementStart(); }).ToList();
        }

        /// <summary>
        /// Builds the food-type view for the whole selected day, in a fixed order: Grains, Fruits,
        /// Dairy, Vegetables, Proteins. Unlike the time view, each of the five headers is added
        /// even when its type has no entries. Nothing is sorted, so rows follow the order in which
        /// the queries return them.
        /// </summary>
        private void OnBtnTypeClick(object sender, EventArgs e)
        {            
            items.Clear();

            btnType.Background = Resources.GetDrawable(Resource.Drawable.sort_selected_background_right);
            typeLabel.SetTextColor(Color.White);

            btnTime.Background = Resources.GetDrawable(Resource.Drawable.sort_left_unselected_background);
            timeLabel.SetTextColor(Resources.GetColor(Resource.Color.darkgray));

            // These are whole-day queries, with no time window, unlike
            // GetDailyNutritionSubtypeInPeriod in the time view.
            var grainsData = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate, DBEnums.MeasureSubtype.Grains);
            var fruitsData = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate, DBEnums.MeasureSubtype.Fruits);
            var dairyData = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate, DBEnums.MeasureSubtype.Dairy);
            var vegetablesData = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate, DBEnums.MeasureSubtype.Vegetables);
            var proteinsData = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate, DBEnums.MeasureSubtype.Proteins);

            //grain data
            items.Add(new NutritionSectionItem { ValueString = "Grains", SubType = DBEnums.MeasureSubtype.Grains });

            // Type headers carry a SubType but no InputTime, since this list is never sorted by
            // time.
            foreach (DbMeasurement dataItem in grainsData)
            {
                items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " oz", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Grains});
            }


            //fruit data
            items.Add(new NutritionSectionItem { ValueString = "Fruits", SubType = DBEnums.MeasureSubtype.Fruits });
            foreach (DbMeasurement dataItem in fruitsData)
            {
                if (dataItem.Value > 1)
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cups", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Fruits });
                    
                }
                else
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cup", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Fruits });
                }
            }


            // dairy data
            items.Add(new NutritionSectionItem { ValueString = "Dairy", SubType = DBEnums.MeasureSubtype.Dairy });
            foreach (DbMeasurement dataItem in dairyData)
            {
                if (dataItem.Value > 1)
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cups", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Dairy });
                    
                }
                else
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cup", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Dairy });
                }
            }


            //vegetables data
            items.Add(new NutritionSectionItem { ValueString = "Vegetables", SubType = DBEnums.MeasureSubtype.Vegetables });
            foreach (DbMeasurement dataItem in vegetablesData)
            {
                if (dataItem.Value > 1)
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cups", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Vegetables });
                    
                }
                else
                {
                    items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " cup", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Vegetables });
                }
            }

            // proteins data
            items.Add(new NutritionSectionItem { ValueString = "Proteins", SubType = DBEnums.MeasureSubtype.Proteins });
            foreach (DbMeasurement dataItem in proteinsData)
            {
                items.Add(new NutritionHistoryItem { ValueString = NutritionActivity.GetFractionDisplay((float)dataItem.Value) + " oz", InputTime = dataItem.MeasurementStart, SubType = DBEnums.MeasureSubtype.Proteins});
            }
        
            if (adapter != null)
            {
                // showIcon is false here, while the time-of-day list passes true.
                adapter.SetData(items, showIcon: false);
            }
        }

        /// <summary>
        /// Closes this screen, which returns to whatever activity lies below it in the back stack.
        /// </summary>
        private void BackToDashboard(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
