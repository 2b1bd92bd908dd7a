/*
 * Lists one day's hydration entries as rounded ounce or millilitre headings and lets rows be
 * removed. OnCreate reads the date from the launching intent and fills the list from the database.
 * The adapter receives both the display items and the matching measurement records, kept
 * index-aligned. A removal comes in through HandleRowRemoved and is posted as a message to a
 * handler built on this activity. HandleMessage then applies it by dropping the same position from
 * both lists and rebuilding the adapter.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using DalveTia.Helpers;

namespace DalveTia
{
	[Activity(Label = "EditMeasurementsActivity")]
	public class EditMeasurementsActivity : BaseActivity, Handler.ICallback
	{
        /// <summary>
        /// Message code that HandleMessage treats as a row removal; other codes fall through
        /// untouched.
        /// </summary>
        private const int MSG_ON_ROW_REMOVED = 1000;
		private ListView editMeasurementsListView;
		/// <summary>
		/// Display rows; entry i describes measurements[i], which is why RemoveRow removes the same
		/// index from both lists.
		/// </summary>
		private List<EditMeasurementTableItem> editMeasurementTableItemList;
		private List<DbMeasurement> measurements;
		/// <summary>
		/// Day to show; stays at the default DateTime when the intent carries no usable
		/// clickedDate.
		/// </summary>
		private DateTime date;

        private Handler handler;

		#region constructors

		public EditMeasurementsActivity()
		{
		}
    
		#endregion

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            // Created with this activity as its callback, so posted messages reach HandleMessage
            // on the looper of the thread running OnCreate.
            handler = new Handler(this);

			SetContentView(Resource.Layout.CreateHydration);

			ActionBar.SetCustomView(Resource.Layout.CustomActionBar);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

            FindViewById<TextView>(Resource.Id.titleView).Text = "Edit Hydration";

			editMeasurementsListView = FindViewById<ListView>(Resource.Id.editMeasurementsListView);

            String dateParam = Intent.GetStringExtra("clickedDate");

            if (dateParam != null && dateParam != string.Empty)
            {
                // Convert.ToDateTime parses with the current culture and throws on text it cannot
                // read.
                this.date = Convert.ToDateTime(dateParam);
            }
            
			this.SetListViewAdapter();
		}

        protected override void OnDestroy ()
        {
            base.OnDestroy ();

            // Closes any progress overlay still shown by the shared AndHUD instance when the
            // screen is destroyed.
            AndroidHUD.AndHUD.Shared.Dismiss (null);
        }
     
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.MainScreenMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Every menu item, including the home-as-up arrow, closes the screen.
			this.Finish();

			return true;
		}

		private void SetListViewAdapter()
		{
			this.editMeasurementTableItemList = new List<EditMeasurementTableItem>();
			
            string unit = UserDefaultsHelper.GetMeasurementUnit();
			this.measurements = DatabaseHelper.GetDailyHydration(this.date);

			foreach (DbMeasurement measurement in measurements)
            {
                // Example: 250.4 ml in metric shows as "250 ml"; in Imperial the value is first
                // converted by MeasurementsHelper, then rounded before " oz" is appended.
                this.editMeasurementTableItemList.Add(new EditMeasurementTableItem()
				{
                    Heading = unit == "Imperial" 
                        ? Math.Round((double)MeasurementsHelper.GetImperialHydrationNumber((float)measurement.Value)) + " oz" 
                        : Math.Round(measurement.Value) + " ml"
				});
			}

			editMeasurementsListView.Adapter = new EditMeasurementAdapter(this, this.editMeasurementTableItemList, measurements);
		}

        private void RemoveRow(int position)
        {
            this.editMeasurementTableItemList.RemoveAt(position);
            this.measurements.RemoveAt(position);

            editMeasurementsListView.Adapter = new EditMeasurementAdapter(this, this.editMeasurementTableItemList, measurements);
        }

        internal void HandleRowRemoved(int position)
        {
            // The wrapper lets the position travel in Message.Obj, which holds an object reference
            // rather than an int.
            var holder = new ObjectWrapper<int>(position);
            this.handler.ObtainMessage(MSG_ON_ROW_REMOVED, holder).SendToTarget();
        }

        public bool HandleMessage(Android.OS.Message msg)
        {
            int i = msg.What;
            switch (i)
            {
                case MSG_ON_ROW_REMOVED:
                    // Any exception from the cast or from the removal is caught and discarded.
                    try
                    {
                        var obj = (ObjectWrapper<int>)msg.Obj;
                        RemoveRow(obj.Value);
                    }
                    catch
                    {

                    }
                    break;
            }
            // Returning false lets the Handler go on to its own HandleMessage after this callback.
            return false;
        }
	}

    public class EditMeasurementTableItem
    {
		public EditMeasurementTableItem()
		{
		}

        public EditMeasurementTableItem(string heading)
        {
            this.Heading = heading;
        }

        public string Heading { get; set; }
    }
}
