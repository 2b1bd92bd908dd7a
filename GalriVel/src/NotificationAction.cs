namespace GalriVel
{
    /// <summary>
    /// The NotificationTypeID values (GlobalConverter.ConvertMessageType) that NotificationsActivity answers
    /// with accept and decline: a friend request received (AcceptFriend/DeclineFriend on "k:&lt;user&gt;"),
    /// an invitation to a team (AcceptInvitation/DeclineInvitation on "a:&lt;group&gt;;b:&lt;invitation&gt;") and
    /// a request to join a team I lead (ConfirmMembership/DeclineMembership on "a:&lt;group&gt;;b:&lt;user&gt;").
    /// The names are those NotificationsActivity reads; each value is the type whose
    /// notification the handlers wired to that name's flag answer.
    /// </summary>
    public enum NotificationAction
    {
        TeamLeaderAcceptsMyJoinRequest = 15,
        FriendAcceptsMyFriendRequest = 11,
        TeamMemberInvitesMe = 17
    }
}
