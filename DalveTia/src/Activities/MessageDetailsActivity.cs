/*
 * Shows one notification message passed in through the launching Intent and records it in the
 * local database. OnCreate binds the views and click handlers once. OnResume rebuilds an
 * InboxModel from the Intent extras, and the click handlers later read its NotificationId. Only
 * admin alerts and system info messages are displayed and stored; any other type sends the user to
 * the main screen instead. Back either just finishes or reopens the inbox, depending on a static
 * flag on InboxActivity, and delete removes the stored message by id before closing.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using GalriVel;
using ObbeTec;
using DalveTia.Models;
using Android.Support.V4.App;
using Android.Support.V13.App;
using Android.Graphics;
using Android.Content;

namespace DalveTia.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBar", Label = "MessageDetailsActivity")]
    public class MessageDetailsActivity : BaseActivity
    {
        #region Fields
        TextView inboxTitleItem;
        TextView inboxMessageItem;
        TextView inboxDate;
        TextView inboxContent;

        Button backButton;
        ImageView deleteButton;
        ImageView messageIcon;

        InboxModel inboxModel;
        #endregion

        #region Constructor
        public MessageDetailsActivity() { }
        #endregion

        #region Life cycle
        /// <summary>
        /// Views are looked up and handlers attached here rather than in OnResume, so each click
        /// handler is subscribed once per activity instance.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.MessageDetailsLayout);

            inboxTitleItem = FindViewById<TextView>(Resource.Id.inboxTitleItemLabel);
            inboxMessageItem = FindViewById<TextView>(Resource.Id.inboxMessageItemLabel);
            inboxDate = FindViewById<TextView>(Resource.Id.inboxDateLabel);
            inboxContent = FindViewById<TextView>(Resource.Id.inboxContentLabel);

            backButton = FindViewById<Button>(Resource.Id.headerBackButton);
            deleteButton = FindViewById<ImageView>(Resource.Id.deleteMessageButton);
            messageIcon = FindViewById<ImageView>(Resource.Id.messageIcon);


            backButton.Click += OnBackClick;
            deleteButton.Click += OnDeleteNotificationClick;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Missing string extras come back as null, and a missing type or id comes back as the
            // -1 default passed to the getter.
            inboxModel = new InboxModel()
            {
                Title = this.Intent.GetStringExtra("title"),
                MessageType = this.Intent.GetIntExtra("messageType", -1),
                Body = this.Intent.GetStringExtra("body"),
                TimeString = this.Intent.GetStringExtra("time"),
                NotificationId = this.Intent.GetLongExtra("notificationId", -1)
            };

            if (inboxModel.MessageType == (int)DBEnums.NotificationType.AdminAlert || inboxModel.MessageType == (int)DBEnums.NotificationType.SystemInfo)
            {
                ShowDetailsMessage();

				// SystemInfo gets the important-message icon. The default arm is reached only by
				// AdminAlert, since the enclosing check admits just these two types.
				switch (inboxModel.MessageType) {
					case (int)DBEnums.NotificationType.SystemInfo:
						this.messageIcon.SetBackgroundResource(Resource.Drawable.ImportantMessageIcon);
						break;
					default:
						this.messageIcon.SetBackgroundResource(Resource.Drawable.AlertsIcon);
						break;
				}
	
                // The table is created if it is absent, so the first insert on a fresh database
                // has a table to write to. OnResume runs each time the activity returns to the
                // foreground, so this insert and the mark-read below repeat on every resume.
                DatabaseHelper.CreateTableNotificationMessageIfNotExists();
                DatabaseHelper.InsertNotificationMessage(new DbNotificationMessage()
                {
                    Text = inboxModel.Body,
                    NotificationTypeID = inboxModel.MessageType,
                    AddedOn = inboxModel.TimeString,
                    NotificationID = inboxModel.NotificationId,
                    Title = inboxModel.Title
                });

                DatabaseHelper.MarkReadNotificationMessage(inboxModel.NotificationId);
            }
            else
            {
                // Unsupported types are not shown: the user is routed to the main screen and this
                // activity closes.
                var inboxListActivity = new Intent(this, typeof(MainScreenActivity));
                this.StartActivity(inboxListActivity);
                this.Finish();
            }
        }
        #endregion

        #region Events
        void OnBackClick(object sender, EventArgs e)
        {
            // When the static flag is set, it is cleared and the activity just finishes. Otherwise
            // a new InboxActivity is started first, so back leads to the inbox list.
            if (InboxActivity.OpenInboxActivity)
            {
                InboxActivity.OpenInboxActivity = false;
            }
            else
            {
                var inboxListActivity = new Intent(this, typeof(InboxActivity));
                this.StartActivity(inboxListActivity);
            }

            this.Finish();
        }

        void OnDeleteNotificationClick(object sender, EventArgs e)
        {
            // Uses the id captured in OnResume. The activity closes straight after, with no
            // confirmation.
            DatabaseHelper.DeleteNotificationMessage(inboxModel.NotificationId);
            this.Finish();
        }
        #endregion

        #region Private methods
        private void ShowDetailsMessage()
        {
            this.RunOnUiThread(() =>
            {
                // A null or empty time falls back to the current time. Otherwise
                // Convert.ToDateTime parses the string and throws FormatException if it cannot.
                inboxDate.Text = string.IsNullOrEmpty(inboxModel.TimeString) ? GlobalConverter.FormatDateTimeNotification(DateTime.Now) : GlobalConverter.FormatDateTimeNotification(Convert.ToDateTime(inboxModel.TimeString));
                // A null title is replaced with the generic notification title.
                inboxTitleItem.Text = inboxModel.Title ?? GlobalConverter.NotificationTitle();
                inboxMessageItem.Text = GlobalConverter.ConvertMessageType(inboxModel.MessageType);
                inboxContent.Text = inboxModel.Body;

            });
        }
        #endregion
    }
}
