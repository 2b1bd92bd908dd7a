/*
 * Binds edit-measurement rows to an Android list, drawing each row's heading and a red remove
 * icon. Tapping the icon first checks the network, then builds a server Measurement from the
 * DbMeasurement at the same position and asks the server to delete it on a thread-pool thread
 * while a loading overlay shows. Only when the server returns true is the measurement deleted from
 * the local database and the owning EditMeasurementsActivity told to drop the row. Items and
 * measurements are read by the same position, so both lists must stay aligned.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Threading;
using AndroidHUD;
using GalriVel;
using Object=Java.Lang.Object;


namespace DalveTia
{
  public class EditMeasurementAdapter : BaseAdapter<EditMeasurementTableItem>
  {
    private List<EditMeasurementTableItem> items;
    private Activity context;
    private List<DbMeasurement> measurements;

	public EditMeasurementAdapter(Activity context, List<EditMeasurementTableItem> items, List<DbMeasurement> measurements)
		{
			this.context = context;
			this.items = items;
			this.measurements = measurements;
		}

    /// <summary>
    /// The id is the position itself, so a row's id changes when earlier rows are removed.
    /// </summary>
    public override long GetItemId(int position)
        {
            return position;
        }

    public override EditMeasurementTableItem this[int position]
		{
			get
			{
				return this.items[position];
			}
		}

    public override int Count
		{
			get
			{
				return this.items.Count;
			}
    }

    // Fill in cell with information
    public override View GetView(int position, View convertView, ViewGroup parent)
    {
      EditMeasurementTableItem item = this.items[position];
      View view = convertView;

      if (view == null)
      {
        // Inflation happens only when no recycled view is passed in; a recycled view is refilled
        // below.
        view = this.context.LayoutInflater.Inflate(Resource.Layout.EditMeasurementCell, null);
      }

      
      view.FindViewById<TextView>(Resource.Id.textViewHeading).Text = item.Heading;

      ImageView removeMeasImage = view.FindViewById<ImageView>(Resource.Id.imageViewRemoveMeasurement);

		removeMeasImage.SetColorFilter(new Android.Graphics.Color(255, 0, 0));

      // The row position travels in the icon's Tag so the shared click handler knows which
      // measurement to delete; it is cast back to int when clicked.
      removeMeasImage.Tag = (Java.Lang.Object)position;
      // Detaching before attaching keeps a recycled view from firing the handler once per earlier
      // GetView call.
      removeMeasImage.Click -= this.OnRemoveMeasurementClick;
      removeMeasImage.Click += this.OnRemoveMeasurementClick;

      return view;
    }

    private void OnRemoveMeasurementClick(object sender, EventArgs e)
    {
      // Without a connection an alert is shown and the method returns before the refresh flag or
      // any data is touched.
      if (!HelperMethods.IsNetworkConnectionOn(context, false))
            {
				context.RunOnUiThread(() => 
					{
						Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder (context);
						alert.SetTitle ("No Internet connection");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage ("Please check your connection and try again");

						alert.SetPositiveButton ("OK", (ss, ee) => {});

						alert.Show();
					});
                return;
            }
        // The refresh flag is set before the server call, so it stays set even if the deletion
        // fails.
        GlobalBundle.shouldBeRefreshed = true;
        int position = (int)((ImageView)sender).Tag;
        List<Measurement> listMeasurements = new List<Measurement>();

		Measurement serverMeasurement = new Measurement();
		// All three timestamps are sent as strings in the server date format.
		serverMeasurement.MeasurementStart = measurements[position].MeasurementStart.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
		serverMeasurement.MeasurementEnd = measurements [position].MeasurementEnd.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
		serverMeasurement.ValueMetric = measurements[position].Value;
		serverMeasurement.DeviceId = measurements[position].DeviceId;
		serverMeasurement.MeasurementTypeId = measurements[position].MeasurementTypeId;
		serverMeasurement.MeasurementSubtypeId = measurements[position].MeasurementSubtypeId;
		serverMeasurement.SynchronizationTime = measurements[position].SynchronizationTime.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
		serverMeasurement.GPSLatitude = measurements[position].GPSLatitude;
		serverMeasurement.GPSLongitute = measurements[position].GPSLongitute;
		serverMeasurement.Timezone = measurements[position].Timezone;
		listMeasurements.Add(serverMeasurement);

        AndHUD.Shared.Show(context, "Loading...", -1, MaskType.Clear, null);
				ThreadPool.QueueUserWorkItem(v =>              
        {
          try
      { 
        // Deleting the measurement on the server, then locally, and updating the list
        bool ret = ServiceHandler.Instance.DeleteHydrations(GlobalBundle.session.SessionId, listMeasurements);

        if (ret)
        {
		  // MeasurementTypeId is narrowed to a byte before it is cast to the local enum.
		  DatabaseHelper.DeleteMeasurement(measurements[position].MeasurementId,(DBEnums.MeasurementType)((byte)measurements[position].MeasurementTypeId),measurements[position].MeasurementEnd);
          ((EditMeasurementsActivity)context).HandleRowRemoved(position);
        }
      }
            catch
            {
            }
					// The overlay is dismissed on the UI thread whether the deletion succeeded,
					// returned false or threw.
					context.RunOnUiThread(() => AndHUD.Shared.Dismiss());
        });
      
    } 
  }
}
