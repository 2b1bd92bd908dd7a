using System;
using System.Linq;
using Android.App;
using DalveTia;
using DalveTia.Activities;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class InboxJobTests
{
	// J26 with B3: the push registration's token goes up with the login; a pushed alert posts a notification whose
	// tap shows the message; Back opens the inbox with it and the server's message (GetInboxMessages, here a friend
	// request), which filters the unread ones, marks one read and deletes the other.
	[Fact]
	public void PushMessageOpensDetailsThenTheInbox()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		HostShell.Execute("broadcast com.google.android.c2dm.intent.REGISTRATION registration_id=token-13b");
		AppDriver.LogIn(user.Email, user.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.Equal("token-13b", ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId).AppAccessDeviceToken);
		var friend = AppDriver.RegisterUser();
		ServiceHandler.Instance.AddFriend(ServiceHandler.Instance.Login(new Login(friend.Email, friend.Password, "1", 2)).Session.SessionId, user.UserId.ToString());

		var screen = HostShell.Execute("broadcast com.google.android.c2dm.intent.RECEIVE \"alert=Scale firmware ready\" \"miniNotification={NotificationID:4242,NotificationTypeID:2,Title:'Update'}\"");
		Assert.Contains("New notification | Scale firmware ready", screen);
		screen = HostShell.Execute("notification " + Host.Notifications.Last().Id);
		AppDriver.WaitFor<MessageDetailsActivity>();
		Assert.Contains("#inboxContentLabel \"Scale firmware ready\"", screen);

		HostShell.Execute("tap headerBackButton");
		AppDriver.WaitFor<InboxActivity>();
		Assert.Contains("items=2", HostShell.Execute("screen"));
		Assert.Contains("items=1", HostShell.Execute("tap unreadMessage"));
		HostShell.Execute("tap allMessage");
		HostShell.Execute("tap EditInboxButton");
		HostShell.Execute("check checkBoxEdit@1 on");
		HostShell.Execute("tap markButton");
		Assert.Contains("items=0", HostShell.Execute("tap unreadMessage"));
		HostShell.Execute("tap allMessage");
		HostShell.Execute("tap EditInboxButton");
		HostShell.Execute("check checkBoxEdit@0 on");
		Assert.Contains("items=1", HostShell.Execute("tap delButton"));

		var stored = Assert.Single(DatabaseHelper.GetNotificationMessages());
		Assert.NotEqual(4242, stored.NotificationID);
		Assert.True(stored.IsRead);
		AppDriver.AssertNoCrashes();
	}

	// J26: each pushed message's notification opens that message.
	[Fact]
	public void EachNotificationOpensItsOwnMessage()
	{
		AppDriver.SignInAsNewUser();
		HostShell.Execute("broadcast com.google.android.c2dm.intent.RECEIVE \"alert=Scale firmware ready\" \"miniNotification={NotificationID:4242,NotificationTypeID:2,Title:'Update'}\"");
		HostShell.Execute("broadcast com.google.android.c2dm.intent.RECEIVE \"alert=Band firmware ready\" \"miniNotification={NotificationID:4243,NotificationTypeID:2,Title:'Update'}\"");
		var screen = HostShell.Execute("notification " + Host.Notifications.Last().Id);
		AppDriver.WaitFor<MessageDetailsActivity>();
		Assert.Contains("#inboxContentLabel \"Band firmware ready\"", screen);
		AppDriver.AssertNoCrashes();
	}

	// J26: offline the inbox opens empty, and its edit buttons change nothing.
	[Fact]
	public void OfflineInboxEditButtonsDoNothing()
	{
		AppDriver.SignInAsNewUser();
		Android.Net.ConnectivityManager.NetworkAvailable = false;
		try
		{
			HostShell.Execute("start InboxActivity");
			AppDriver.WaitFor<InboxActivity>();
			AppDriver.WaitForDialog();
			HostShell.Execute("dialog OK");
			HostShell.Execute("tap EditInboxButton");
			HostShell.Execute("tap delButton");
			HostShell.Execute("tap markButton");
			AppDriver.AssertNoCrashes();
		}
		finally
		{
			Android.Net.ConnectivityManager.NetworkAvailable = true;
		}
	}
}
