namespace GalriVel
{
    /// <summary>
    /// The NotificationTypeID values (GlobalConverter.ConvertMessageType) whose notification links
    /// to a profile or a team.
    /// </summary>
    public enum NotificationAction
    {
        TeamLeaderAcceptsMyJoinRequest = 9,
        FriendAcceptsMyFriendRequest = 12,
        TeamMemberInvitesMe = 15
    }
}
