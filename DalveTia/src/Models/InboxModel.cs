/*
 * Holds one inbox notification for display, with read and selection flags kept alongside the
 * message fields.
 */
using System;

namespace DalveTia.Models
{
	public class InboxModel
	{
		public InboxModel ()
		{
		}

		public Nullable<long> Id { get; set; }

		public long NotificationId { get; set; }

		public string Title { get; set; }

		public string Message { get; set; }

        public string Body { get; set; }

		public int MessageType { get; set; }

		public bool IsRead { get; set; }

		public string TimeString { get; set; }

        public bool IsSelected { get; set; }
    }
}
