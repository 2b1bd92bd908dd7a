/*
 * Shows a list of headings with images that the caller passes as parcelable items, titled Friends
 * or Teams by a boolean extra. OnCreate copies the items into a list and binds them to a
 * GenericAdapter when any exist; otherwise it hides the spinner and turns the loading text into an
 * empty message. GenericTableItem is the parcel format: it writes Heading then ImageResource, and
 * GenericTableItemCreator, exposed to Android as the CREATOR field, reads them back in the same
 * order.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Gms.Analytics;
using GalriVel;

namespace DalveTia
{
	[Activity (Label = "GenericListActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class GenericListActivity : DalveTia.Activities.BaseActivity
	{
		/// <summary>
		/// Picks the friends or teams wording; false when the intent has no extras.
		/// </summary>
		private	bool isFriendsActivity;
		private ListView friendsteamsListView;
		private List<GenericTableItem> tableItems;
		private RelativeLayout loadingFriendsRelativeLayout;
		private TextView loadingTextView;
		private ImageView spinnerImageView;
		private Animation spinnerAnimation;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView (Resource.Layout.GenericListActivity);
			ActionBar.SetCustomView (Resource.Layout.ActionBarTitle);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled (true);			
			tableItems = new List<GenericTableItem> ();
			Bundle extras = Intent.Extras;
			if (extras != null) 
			{
				isFriendsActivity = extras.GetBoolean ("isFriendLayout");
				// Each element is rebuilt through GenericTableItemCreator before being cast back
				// to GenericTableItem.
				System.Collections.IList  temp = extras.GetParcelableArrayList("tableItems");
				foreach(var item in temp)
				{
					tableItems.Add ((GenericTableItem)item);
				}
			}
						
			//Loading elements
			loadingFriendsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.loadingFriendsRelativeLayout);
			// The loading panel starts visible and also serves as the empty-state message.
			loadingFriendsRelativeLayout.Visibility = ViewStates.Visible;
			loadingTextView = FindViewById<TextView>(Resource.Id.LoadingFriendsTextView);
			loadingTextView.Text = (isFriendsActivity) ? "Loading friends..." : "Loading teams...";
			
			//Title
			FindViewById<TextView> (Resource.Id.actionBarTitleTextView).Text = (isFriendsActivity) ? "Friends" : "Teams";
			FindViewById<LinearLayout> (Resource.Id.LoadingProgressBarLinearLayout).Visibility = ViewStates.Gone;

			//Loading animations
			spinnerImageView = FindViewById<ImageView> (Resource.Id.loadingProgressBarImage);
			spinnerAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.anim_progress_bar);
			spinnerImageView.StartAnimation(spinnerAnimation);

			friendsteamsListView = FindViewById<ListView>(Resource.Id.friendsteamsListView);
			// With items, the panel is hidden and the list is bound; with none, only the spinner
			// is hidden and the panel text becomes the empty message in black.
			if (tableItems.Count > 0) 
			{
				loadingFriendsRelativeLayout.Visibility = ViewStates.Gone;
				friendsteamsListView.Adapter = new GenericAdapter (this, tableItems);
			} 
			else 
			{
				spinnerImageView.Visibility = ViewStates.Gone;
				if (isFriendsActivity)
				{
					loadingTextView.Text = "No friend found.";
				}
				else
				{
					loadingTextView.Text = "No team found.";
				}
				loadingTextView.SetTextColor(this.Resources.GetColor (Android.Resource.Color.Black));
			}
			GoogleAnalyticsHelper.SendAppView(this);
		}
		
		protected override void OnStart()
		{
			base.OnStart();
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}
		/**
        * Stop activity for analytic.
        */
		protected override void OnStop()
		{
			base.OnStop();
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}
		
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.ActionBarBackButtonMenu, menu);
			return true;
		}
		
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			this.Finish();
			return true;
		}
	}
	
	public class GenericTableItem : Java.Lang.Object, Android.OS.IParcelable
	{
		public GenericTableItem(string heading,string imageResource)
		{
			this.Heading = heading;
			this.ImageResource = imageResource;
		}
		
		/// <summary>
		/// ExportField publishes the returned creator as the static CREATOR field that Android's
		/// Parcel API looks up to rebuild this type.
		/// </summary>
		[Java.Interop.ExportField("CREATOR")]
		public static GenericTableItemCreator InitializeCreator()
		{
			return new GenericTableItemCreator(); 
		}
		
		public string Heading
		{
			get;
			set;
		}
		
		public string ImageResource { 
			get;
			set;
		}
		
		public void WriteToParcel(Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
		{
			// The write order must match CreateFromParcel: Heading first, then ImageResource.
			dest.WriteString(this.Heading);
			dest.WriteString(this.ImageResource);
		}
		
		public int DescribeContents ()
		{
			// 0 means the parcel holds no file descriptors.
			return 0;
		}
	}
	
	public class GenericTableItemCreator : Java.Lang.Object, Android.OS.IParcelableCreator
	{
		public Java.Lang.Object CreateFromParcel(Android.OS.Parcel source)
		{
			// C# evaluates arguments left to right, so the first ReadString becomes Heading and
			// the second ImageResource.
			return new GenericTableItem(source.ReadString(), source.ReadString());
		}
		public Java.Lang.Object[] NewArray(int size)
		{
			// Returns an empty array of the requested size for the framework to fill.
			return new Java.Lang.Object[size];
		}
	}
}
