using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using GalriVel;
using DalveTia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalveTia.Adapters
{
    /// <summary>
    /// Holds references to the child views of one inbox row. GetView fills these fields after
    /// looking up each view by id.
    /// </summary>
    class InboxHolder : Java.Lang.Object
    {
        public TextView TitleTextView;
        public TextView DetailTextView;
        public TextView MessageItem;
        public ImageView BlueDotItem; 
        public ImageView ImageItem; 
        public TextView TimeTextView;
        public CheckBox CheckBoxEdit;
        public InboxHolder(Color bgColor)
            : base()
        {
        }
    }
    public class InboxAdapter : BaseAdapter
    {
        private IList<InboxModel> items;
        private Activity context;
        private int padding, initialx, currentx;

        private InboxHolder viewHolder;

        private bool isEditting;

        public InboxAdapter(Activity context, IList<InboxModel> items) : base ()
        {
            this.context = context;
            this.items = items;
        }

        public void SetData(IList<InboxModel> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }
        #region implemented abstract members of BaseAdapter
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Returns the position itself, boxed as a Java object, rather than the model.
        /// GetItemAtPosition returns the InboxModel.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public InboxModel GetItemAtPosition(int position)
        {
            return items[position];
        }
      
        public override int Count
        {
            get
            {
                return items.Count;
            }
        }
     
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The position has to be inside the current list. items[position] throws otherwise.
            InboxModel item = items [position];

            View view = convertView;

            if (view == null) 
            {
                view = context.LayoutInflater.Inflate (Resource.Layout.InboxExpandCell, null);
            }

            // A new holder is built and its views are looked up on every call, whether or not
            // convertView was recycled. The exception from setting the Tag is caught and ignored.
            InboxHolder viewHolder = new InboxHolder (context.Resources.GetColor (Resource.Color.DefaultColor));
            try {
                view.Tag = viewHolder;
            } catch (Java.Lang.IllegalArgumentException ex) {
            }
           
            viewHolder.TitleTextView = view.FindViewById<TextView> (Resource.Id.titleTextView);
            viewHolder.ImageItem = view.FindViewById<ImageView> (Resource.Id.imageViewIconGoal);
            viewHolder.BlueDotItem = view.FindViewById<ImageView> (Resource.Id.imgViewBlueDot);
            viewHolder.MessageItem = view.FindViewById<TextView> (Resource.Id.titleItem); 
            viewHolder.DetailTextView = view.FindViewById<TextView> (Resource.Id.introductionTextView);
            viewHolder.TimeTextView = view.FindViewById<TextView> (Resource.Id.timeLabel);
            viewHolder.CheckBoxEdit = view.FindViewById<CheckBox> (Resource.Id.checkBoxEdit);
            
            var utcDate = DateTime.Now;
            // If TimeString does not match DATE_FORMAT_FROM_SERVER, TryParseExact sets utcDate to
            // DateTime.MinValue, and that value falls through to the short-date branch below.
            DateTime.TryParseExact (item.TimeString, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER,
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out utcDate);
            DateTime dayOfWeek = StartOfWeek (DateTime.Now, DayOfWeek.Monday);

            string showTime = string.Empty;
            // Items from today show a short local time, items from later this week show a weekday
            // name, and older items show a short date. The comparison is strict, so a Monday that
            // is not today shows a date. Example: if today is Thursday, Tuesday shows "Tuesday",
            // but Monday shows the short date.
            if (utcDate.Date == DateTime.Now.Date) {
                showTime = utcDate.ToString (UserDefaultsHelper.HOUR_FORMAT_SHORT_VIEW_LOCAL);
            } else if (utcDate.Date > dayOfWeek) {
                showTime = utcDate.DayOfWeek.ToString ();
            } else {
                showTime = utcDate.ToString (UserDefaultsHelper.DATE_FORMAT_SHORT_VIEW_LOCAL);
            }

            viewHolder.TimeTextView.Text = showTime;
            viewHolder.TitleTextView.Text = item.Title;
            // Message type 33 gets the ic_client_msg icon and every other type gets ic_comp_msg.
            // The text label comes from GlobalConverter.
            switch (item.MessageType) {
            case 33:
                viewHolder.ImageItem.SetImageResource (Resource.Drawable.ic_client_msg);
                break;
            default:
                viewHolder.ImageItem.SetImageResource (Resource.Drawable.ic_comp_msg);
                break;
            }
            viewHolder.MessageItem.Text = GlobalConverter.ConvertMessageType (item.MessageType);
            viewHolder.DetailTextView.Text = item.Body;

            // Read items hide the blue dot and use a normal title. Unread items show the dot in
            // bold. After this block the row's Tag holds the string "Read" for read items and null
            // for unread items, replacing the holder set above.
            if (item.IsRead == true) {
                viewHolder.BlueDotItem.Visibility = ViewStates.Gone;
                viewHolder.TitleTextView.SetTypeface (null, Android.Graphics.TypefaceStyle.Normal);

                if(view.Tag == null || !view.Tag.ToString().Equals("Read"))
                    view.Tag = "Read";
            }
            else
            {
                viewHolder.BlueDotItem.Visibility = ViewStates.Visible;
                viewHolder.TitleTextView.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                view.Tag = null;
            }

            // In edit mode the checkbox is shown and the row is made non-clickable. Outside edit
            // mode the checkbox is hidden and the row is clickable again.
            if (isEditting == false) 
            {
                viewHolder.CheckBoxEdit.Visibility = ViewStates.Gone;
                view.Clickable = true;
            } 
            else 
            {
                viewHolder.CheckBoxEdit.Visibility = ViewStates.Visible;
                view.Clickable = false;
            }

            viewHolder.CheckBoxEdit.Checked = item.IsSelected;
            // The checkbox stores its row position so that CheckBoxEdit_Click can find the
            // matching item. A recycled checkbox gets the new position here.
            viewHolder.CheckBoxEdit.Tag = position;
            viewHolder.CheckBoxEdit.Click += CheckBoxEdit_Click;
            return view;
        }

        /// <summary>
        /// Copies the checkbox state into the item's IsSelected. GetSelectedItems later reads these
        /// flags. The Tag is expected to hold the int set in GetView.
        /// </summary>
        void CheckBoxEdit_Click (object sender, EventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            if (checkbox.Tag != null) 
            {
                int position = (int)checkbox.Tag;
                InboxModel item = items [position];
                item.IsSelected = checkbox.Checked;
            }
        }

        public void RemoveView(int position)
        {
            // Positions outside the list are ignored.
            if (position >= 0 && position < items.Count)
            {
                // The item is captured before RemoveAt so that the background delete uses the
                // right NotificationId. The list removal and the refresh happen at once on the
                // calling thread, without waiting for the database task.
                var item = items[position];
                Task.Factory.StartNew(() =>
                    {
                        DatabaseHelper.DeleteNotificationMessage(item.NotificationId);
                    });
                items.RemoveAt(position);

                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// The position must be valid, because it is not range-checked here. The in-memory flag and
        /// the database are both updated before the redraw, and the database call runs on the
        /// calling thread.
        /// </summary>
        public void MarkAsReadItem(int position)
        {
            var item = items[position];
            item.IsRead = true; 
            DatabaseHelper.MarkReadNotificationMessage(item.NotificationId); 
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Goes back to the most recent startOfWeek day at midnight, treating the current day as
        /// within its own week. Example with Monday: on Sunday, diff = 0 - 1 = -1, which becomes 6,
        /// so it goes back 6 days to Monday. On Wednesday, diff = 2. On Monday, diff = 0, and the
        /// same date is returned.
        /// </summary>
        public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }
            return dt.AddDays(-1 * diff).Date;
        }

        public void ChangeModeInboxList(bool isEdit)
        {
            isEditting = isEdit;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns a new list of the items whose IsSelected is true, in list order. Removing
        /// entries from the result does not change the adapter's list.
        /// </summary>
        public IList<InboxModel> GetSelectedItems()
        {
            return this.items.Where(c => c.IsSelected == true).ToList();
        }
        #endregion
    }
}
