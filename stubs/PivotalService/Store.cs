// Stands in for the PivotalService REST service's data and operations (kept in memory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using GalriVel;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using static GalriVel.Filters;

namespace PivotalService
{
    public class Store
    {
        /// <summary>The date format the service sends (DATE_FORMAT_FROM_SERVER): no "T", so the client's JObject.Parse
        /// leaves it a string. The app's dates (DATE_FORMAT_TO_SERVER) may carry milliseconds, kept as sent.</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        public static readonly TimeSpan SessionLife = TimeSpan.FromHours(24);

        class Account { public User User; public string Password, TempPassword; public ContactInfo Contact; }
        class Friendship { public int From, To; public byte Status; }
        class Group { public Population Pop; public Dictionary<int, byte> Members = new Dictionary<int, byte>(); public HashSet<int> Muted = new HashSet<int>(); public List<BoardPost> Board = new List<BoardPost>(); }

        // FriendshipStatus and MembershipStatus as the app numbers them (Public: a viewer who is not a member).
        const byte Public = 0, Requested = 1, Confirmed = 2, Ignored = 3, Admin = 4, Invited = 5, Creator = 6;

        readonly object gate = new object();
        readonly ILogger log;
        readonly Random random = new Random();
        int lastId;
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, (int UserId, DateTime Start)> sessions = new Dictionary<string, (int, DateTime)>();
        readonly List<GoalSettings> goals = new List<GoalSettings>();
        readonly List<Measurement> measurements = new List<Measurement>();
        readonly List<Friendship> friendships = new List<Friendship>();
        readonly List<Group> groups = new List<Group>();
        readonly List<NotificationMessage> notes = new List<NotificationMessage>();
        readonly Dictionary<string, Alarm> alarms = new Dictionary<string, Alarm>();
        readonly Dictionary<int, NotificationSetting> noteSettings = new Dictionary<int, NotificationSetting>();
        readonly Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();

        public Store(ILogger log)
        {
            this.log = log;
        }

        /// <summary>Runs one call: returns the result key ("...Result", or null for an empty body) and its value.</summary>
        public (string, object) Call(string method, string[] segs, JObject b)
        {
            lock (gate)
            {
                if (method == "GET")
                    return Get(segs.Take(2).Select(s => s.ToLowerInvariant()).Aggregate((x, y) => x + "/" + y), segs.Skip(2).ToArray());
                return Post(string.Join("/", segs).ToLowerInvariant(), b);
            }
        }

        (string, object) Get(string route, string[] a)
        {
            switch (route)
            {
                case "util/emailtaken": return ("EmailTakenResult", Find(a[0]) != null);
                case "util/usernametaken": return ("UsernameTakenResult", accounts.Any(x => Same(x.User.ProfileName, a[0])));
                case "users/getdata": return ("GetUserDataResult", UserView(Me(a[0]), SessionUser(a[0])));
                case "users/getprofile": return ("GetProfileDataResult", UserView(Acc(Id(a[1])), SessionUser(a[0])));
                case "groups/getgroup": { int me = SessionUser(a[0]); return ("GetPopulationDataResult", PopView(Grp(Id(a[1])), me)); }
                case "users/getalarmsetting": return ("GetAlarmSettingResult", alarms.GetValueOrDefault(SessionUser(a[0]) + ":" + a[1]));
                case "notifications/getnotificationsetting": return ("GetNotificationSettingResult", noteSettings.GetValueOrDefault(SessionUser(a[0])));
            }
            throw new Fault(404, "No such call");
        }

        (string, object) Post(string route, JObject b)
        {
            switch (route)
            {
                case "users/registerwithdevice": return ("AppUserRegistrationResult", Register(Arg<User>(b, "pUser")));
                case "v2/login": return ("UserLoginV2Result", SignIn(Arg<Login>(b, "pLoginData")));
                case "users/sendemailsupport":
                    log.LogInformation("Support request {Type} from {Email}, device {Device}, bluetooth {Bt}: {Content}", Str(b, "requestType"), Str(b, "email"),
                        Str(b, "deviceCode"), Str(b, "bluetooth"), Str(b, "content") == null ? null : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Str(b, "content"))));
                    return (null, null);
                case "users/resetpasswordviamail":
                    {
                        var acc = Find(Str(b, "email"));
                        if (acc == null)
                            return ("ResetPasswordViaMailResult", false);
                        acc.TempPassword = new string(Enumerable.Range(0, 8).Select(i => "abcdefghjkmnpqrstuvwxyz23456789"[random.Next(31)]).ToArray());
                        // The server's log stands in for the mail.
                        log.LogInformation("Mail to {Email}: your temporary password is {Temp}", acc.User.Email, acc.TempPassword);
                        return ("ResetPasswordViaMailResult", true);
                    }
                case "users/resetpassword":
                    {
                        var acc = Find(Str(b, "email"));
                        if (acc == null || acc.TempPassword == null || acc.TempPassword != Str(b, "token") || string.IsNullOrEmpty(Str(b, "newPassword")))
                            throw new Fault(400, "Invalid temporary password");
                        acc.Password = Str(b, "newPassword");
                        acc.TempPassword = null;
                        acc.User.AppAccessDeviceToken = Str(b, "deviceCode");
                        return ("ResetPasswordResult", Welcome(acc, false));
                    }
            }
            int me = SessionUser(Str(b, "pSessionId"));
            Account my = Acc(me);
            switch (route)
            {
                // Users
                case "users/updatecontactinfo":
                    {
                        var c = Arg<ContactInfo>(b, "pCinf");
                        c.ContactInfoId = my.Contact?.ContactInfoId ?? NextId();
                        my.Contact = c;
                        my.User.City = c.City ?? my.User.City;
                        my.User.State = c.State ?? my.User.State;
                        my.User.LocationId = c.LocationId ?? my.User.LocationId;
                        return ("UpdateUserContactInfoResult", c.ContactInfoId);
                    }
                case "users/updateprofile":
                    {
                        var u = Arg<User>(b, "pUser");
                        if ((u.Email != null && accounts.Any(x => x != my && Same(x.User.Email, u.Email))) || (u.ProfileName != null && accounts.Any(x => x != my && Same(x.User.ProfileName, u.ProfileName))))
                            throw new Fault(409, "Email or profile name already taken");
                        if (!string.IsNullOrEmpty(u.Password))
                            my.Password = u.Password;
                        var old = my.User;
                        u.UserId = me; u.Email = u.Email ?? old.Email; u.Password = null; u.IsActive = true; u.RegistrationDate = old.RegistrationDate;
                        u.ProfileId = old.ProfileId; u.FitnessProfileId = old.FitnessProfileId; u.Devices = old.Devices; u.UserPic = u.UserPic ?? old.UserPic;
                        my.User = u;
                        return ("UpdateProfileV2Result", me);
                    }
                case "users/delete":
                    my.User.IsActive = false;
                    foreach (var s in sessions.Where(s => s.Value.UserId == me).ToList()) sessions.Remove(s.Key);
                    friendships.RemoveAll(f => f.From == me || f.To == me);
                    foreach (var g in groups) g.Members.Remove(me);
                    return ("DeleteUserResult", true);
                case "users/setprofilepicture": return ("SetPictureResult", my.User.UserPic = Picture(b));
                case "users/getfriends": return ("GetFriendsResult", Friends(me).Select(id => Mini(Acc(id), me)).ToList());
                case "users/getmyjoined": return ("GetMyGroupsResult", groups.Where(g => g.Members.ContainsKey(me) && g.Members[me] != Ignored).Select(g => MiniG(g, me)).ToList());
                case "users/filtered":
                    {
                        var f = Arg<ProfileFilter>(b, "pPfilter");
                        var found = accounts.Where(x => x.User.IsActive == true && x.User.UserId != me && x.User.UserId != f.ExcludedUserID
                            && (string.IsNullOrEmpty(f.TheString) || new[] { x.User.ProfileName, x.User.FirstName, x.User.LastName, x.User.Email }.Any(s => s != null && s.Contains(f.TheString, StringComparison.OrdinalIgnoreCase))));
                        return ("SearchProfilesResult", Window(found, f).Select(x => Mini(x, me)).ToList());
                    }
                case "users/savealarmsetting":
                    {
                        var alarm = Arg<Alarm>(b, "alarmSetting");
                        alarm.UserId = me;
                        alarms[me + ":" + alarm.DeviceId] = alarm;
                        return (null, null);
                    }
                case "users/replaceband":
                    {
                        string code = Str(b, "deviceCode");
                        if (Owner(code) is Account other && other != my)
                            throw new Fault(409, "The band belongs to another user");
                        my.User.Devices.RemoveAll(d => d.DeviceTypeId == 1);
                        my.User.Devices.Add(new Device { DeviceId = NextId(), DeviceTypeId = 1, DeviceCode = code, IsActive = true });
                        return (null, null);
                    }
                // Devices
                case "devices/register":
                    {
                        var d = Arg<Device>(b, "pDevice");
                        var owner = Owner(d.DeviceCode);
                        if (owner != null && owner != my)
                            return ("RegisterDeviceResult", false);
                        my.User.Devices.RemoveAll(x => x.DeviceCode == d.DeviceCode);
                        d.DeviceId = NextId();
                        my.User.Devices.Add(d);
                        return ("RegisterDeviceResult", true);
                    }
                case "devices/unregister": return ("UnregisterDeviceResult", my.User.Devices.RemoveAll(x => x.DeviceCode == Str(b, "pDeviceCode")) > 0);
                // Friends
                case "friends/add":
                    {
                        int to = Id(b["pUserId"]);
                        Acc(to);
                        if (to == me || friendships.Any(f => (f.From == me && f.To == to) || (f.From == to && f.To == me)))
                            return ("AddFriendResult", false);
                        friendships.Add(new Friendship { From = me, To = to, Status = Requested });
                        Notify(to, 11, "k:" + me, me, null);
                        Notify(me, 10, "k:" + to, to, null);
                        return ("AddFriendResult", true);
                    }
                case "friends/unfriend": { int other = Id(b["pUserId"]); return ("RemoveFriendResult", friendships.RemoveAll(f => (f.From == me && f.To == other) || (f.From == other && f.To == me)) > 0); }
                case "friends/accept":
                case "friends/decline":
                    {
                        // pUserId carries the roster id of the request's notification ("k:<id>"), which is the requester's user id.
                        int from = Id(b["pUserId"]);
                        var f = friendships.Find(x => x.From == from && x.To == me && x.Status == Requested);
                        bool accept = route == "friends/accept";
                        if (f != null)
                        {
                            f.Status = accept ? Confirmed : Ignored;
                            notes.RemoveAll(n => n.TargetUserID == me && n.NotificationTypeID == 11 && n.PosterUserID == from);
                            if (accept) Notify(from, 12, "k:" + me, me, null);
                        }
                        return (accept ? "AcceptFriendResult" : "DeclineFriendResult", f != null);
                    }
                // Groups
                case "groups/register":
                    {
                        var p = Arg<Population>(b, "pGroup");
                        if (groups.Any(g => Same(g.Pop.Name, p.Name)))
                            throw new Fault(409, "Group name already taken");
                        p.PopulationId = NextId();
                        p.AdminId = me;
                        p.DateCreated = Now();
                        var grp = new Group { Pop = p };
                        grp.Members[me] = Creator;
                        groups.Add(grp);
                        Notify(me, 13, "a:" + p.PopulationId, me, p.PopulationId);
                        return ("RegisterPopulationResult", p.PopulationId.ToString());
                    }
                case "groups/update":
                    {
                        var p = Arg<Population>(b, "pGroup");
                        var g = Grp(p.PopulationId ?? 0);
                        Lead(g, me);
                        if (groups.Any(x => x != g && Same(x.Pop.Name, p.Name)))
                            throw new Fault(409, "Group name already taken");
                        p.AdminId = g.Pop.AdminId; p.DateCreated = g.Pop.DateCreated; p.PopulationPic = p.PopulationPic ?? g.Pop.PopulationPic;
                        g.Pop = p;
                        return ("UpdatePopulationResult", p.PopulationId);
                    }
                case "groups/join":
                    {
                        int uid = Id(b["pUserId"]);
                        var g = Grp(Id(b["pGroupId"]));
                        if (uid != me)
                            Lead(g, me);
                        if (g.Members.ContainsKey(uid))
                            return ("JoinGroupResult", g.Members[uid] != Invited && g.Members[uid] != Ignored);
                        g.Members[uid] = g.Pop.ApproveMembers ? Requested : Confirmed;
                        foreach (var lead in g.Members.Where(m => m.Value == Admin || m.Value == Creator).Select(m => m.Key))
                            Notify(lead, g.Pop.ApproveMembers ? 17 : 26, "a:" + g.Pop.PopulationId + ";b:" + uid, uid, g.Pop.PopulationId);
                        return ("JoinGroupResult", true);
                    }
                case "groups/delete":
                    {
                        var g = Grp(Id(b["pGroupId"]));
                        Lead(g, me);
                        groups.Remove(g);
                        goals.RemoveAll(x => x.PopulationID == g.Pop.PopulationId);
                        return ("DeletePopulationResult", true);
                    }
                case "groups/removemember":
                    {
                        var g = Grp(Id(b["pGroupId"]));
                        Lead(g, me);
                        return ("RemoveMemberResult", g.Members.Remove(Id(b["pUserId"])));
                    }
                case "groups/leave":
                    {
                        var g = Grp(Id(b["pGroupId"]));
                        bool left = g.Members.Remove(me);
                        if (g.Members.Count == 0) groups.Remove(g);
                        return ("LeaveGroupResult", left);
                    }
                case "groups/getallgoaldata":
                    {
                        var g = Grp(Id(b["pPopId"]));
                        DateTime day = ParseDate(Str(b, "fetchDate")) ?? DateTime.Today;
                        var members = Members(g).ToList();
                        return ("GetPopulationsAllGoalDataResult", goals.Where(x => x.PopulationID == g.Pop.PopulationId).Select(x => new GoalDisplay
                        {
                            GoalID = x.GoalID, FitnessProfileID = x.FitnessProfileID, PopulationID = x.PopulationID, GoalTypeID = x.GoalTypeID, IsDaySpecific = x.IsDaySpecific,
                            GoalTrackingStart = x.GoalTrackingStart, ValueMetric = Target(x.ValMetric, day), ValueImperial = Target(x.ValImperial, day), FetchDate = Str(b, "fetchDate"),
                            Score = members.Count == 0 ? 0 : Math.Round(members.Average(m => Score(m, x, day)), 2), GoalsDefaultID = x.GoalsDefaultID,
                            StartWeightMetric = x.StartWeightMetric, StartWeightImperial = x.StartWeightImperial
                        }).ToList());
                    }
                case "groups/getgoalsettings": { var g = Grp(Id(b["pPopId"])); return ("GetPopulationsGoalSettingsResult", goals.Where(x => x.PopulationID == g.Pop.PopulationId).ToList()); }
                case "groups/filtered":
                    {
                        var f = Arg<GroupFilter>(b, "pGroupFilter");
                        // IsPublic: 1 public only, 0 private only, anything else (the app sends 2) both.
                        var found = groups.Where(g => (f.IsPublic > 1 || g.Pop.IsPublic == (f.IsPublic == 1))
                            && (string.IsNullOrEmpty(f.TheString) || (g.Pop.Name ?? "").Contains(f.TheString, StringComparison.OrdinalIgnoreCase) || (g.Pop.Description ?? "").Contains(f.TheString, StringComparison.OrdinalIgnoreCase))
                            && (f.GoalTypes == null || f.GoalTypes.Count == 0 || goals.Any(x => x.PopulationID == g.Pop.PopulationId && f.GoalTypes.Contains(x.GoalTypeID))));
                        return ("SearchGroupsResult", Window(found, f).Select(g => MiniG(g, me)).ToList());
                    }
                case "groups/postmessage":
                    {
                        var m = Arg<BoardMsg>(b, "pMsg");
                        var g = Grp(m.PopulationId);
                        if (!IsMember(g, me) || (g.Pop.MsgBoardLocked && !IsLead(g, me)))
                            throw new Fault(400, "Not allowed to post on this board");
                        var post = new BoardPost { UserId = me, UserPicThumbnail = my.User.UserPic, ProfileName = my.User.ProfileName, BoardMsgId = NextId(), PopulationId = m.PopulationId, Message = m.Message, PostedOn = Now() };
                        g.Board.Add(post);
                        foreach (int uid in Members(g).Where(u => u != me && !g.Muted.Contains(u)))
                            Notify(uid, 27, "a:" + g.Pop.PopulationId + ";b:" + post.BoardMsgId, me, g.Pop.PopulationId);
                        return ("PostBoardMessageResult", post);
                    }
                case "groups/deletemessage":
                    {
                        long id = Id(b["pMsgId"]);
                        var g = groups.Find(x => x.Board.Any(p => p.BoardMsgId == id));
                        return ("DeleteBoardMessageResult", g != null && g.Board.RemoveAll(p => p.BoardMsgId == id && (p.UserId == me || IsLead(g, me))) > 0);
                    }
                case "groups/getmessages":
                    {
                        var f = Arg<BoardMsgFilter>(b, "pMsgFilter");
                        var g = Grp(f.GroupId);
                        if (!g.Pop.IsPublic && !IsMember(g, me))
                            throw new Fault(400, "Not a member of this group");
                        return ("SearchBoardMessagesResult", Window(g.Board.AsEnumerable().Reverse(), f).ToList());
                    }
                case "groups/invitemultiple":
                    {
                        var g = Grp(Id(b["pGroupId"]));
                        if (!IsMember(g, me))
                            throw new Fault(400, "Not a member of this group");
                        return ("InviteUsersResult", b["pUserIds"].Select(t =>
                        {
                            int uid = Id(t);
                            if (uid == me || g.Members.ContainsKey(uid) || !accounts.Any(x => x.User.UserId == uid && x.User.IsActive == true))
                                return "False";
                            g.Members[uid] = Invited;
                            // The invitation id (second part) is the group's id.
                            Notify(uid, 15, "a:" + g.Pop.PopulationId + ";b:" + g.Pop.PopulationId, me, g.Pop.PopulationId);
                            return "True";
                        }).ToList());
                    }
                case "groups/confirmmembership":
                case "groups/declinemembership":
                    {
                        // The app sends the group id in pUserId and the roster id (the asking user's id) in pGroupId.
                        var g = Grp(Id(b["pUserId"]));
                        int uid = Id(b["pGroupId"]);
                        Lead(g, me);
                        bool asked = g.Members.GetValueOrDefault(uid) == Requested;
                        bool confirm = route == "groups/confirmmembership";
                        if (asked && confirm) { g.Members[uid] = Confirmed; Notify(uid, 9, "a:" + g.Pop.PopulationId, me, g.Pop.PopulationId); }
                        else if (asked) g.Members.Remove(uid);
                        notes.RemoveAll(n => n.NotificationTypeID == 17 && n.PosterUserID == uid && n.PosterPopulationID == g.Pop.PopulationId);
                        return (confirm ? "ConfirmMembershipResult" : "DeclineMembershipResult", asked ? "True" : "False");
                    }
                case "groups/acceptinvitation":
                case "groups/declineinvitation":
                    {
                        var g = Grp(Id(b["pGroupId"]));
                        bool invited = g.Members.GetValueOrDefault(me) == Invited;
                        bool accept = route == "groups/acceptinvitation";
                        if (invited && accept) g.Members[me] = Confirmed;
                        else if (invited) g.Members.Remove(me);
                        notes.RemoveAll(n => n.TargetUserID == me && n.NotificationTypeID == 15 && n.PosterPopulationID == g.Pop.PopulationId);
                        return (accept ? "AcceptInvitationResult" : "DeclineInvitationResult", invited);
                    }
                case "groups/setpicture": { var g = Grp(Id(b["pGroupId"])); Lead(g, me); return ("SetPopulationPictureResult", g.Pop.PopulationPic = Picture(b)); }
                case "groups/togglereceivenotifications":
                    {
                        var g = Grp(Id(b["pGid"]));
                        if (!g.Muted.Remove(me)) g.Muted.Add(me);
                        return ("ToggleReceiveNotificationsResult", IsMember(g, me));
                    }
                case "statistics/groups/members/avg":
                    {
                        var g = Grp(Id(b["pGroupId"]));
                        var gg = goals.Where(x => x.PopulationID == g.Pop.PopulationId).ToList();
                        Func<int, DateTime, decimal> dayScore = (uid, day) => gg.Count == 0 ? 0 : gg.Average(x => Score(uid, x, day));
                        return ("GetPopulationMembersAvgScoredResult", Members(g).Select(uid => new UserGoalMiniStat
                        {
                            User = Mini(Acc(uid), me), AverageScoreDay = Math.Round(dayScore(uid, DateTime.Today), 2),
                            AverageScoreWeek = Math.Round(Enumerable.Range(0, 7).Average(i => dayScore(uid, DateTime.Today.AddDays(-i))), 2)
                        }).ToList());
                    }
                // Goals
                case "goals/register":
                    {
                        var goal = Arg<Goal>(b, "pGoal");
                        if (goal.PopulationId != null) Lead(Grp(goal.PopulationId.Value), me);
                        int? profile = goal.PopulationId == null ? my.User.FitnessProfileId : null;
                        // One goal of a type per owner: a new one replaces the old.
                        goals.RemoveAll(x => x.GoalTypeID == goal.GoalTypeId && x.PopulationID == goal.PopulationId && x.FitnessProfileID == profile);
                        long id = NextId();
                        var weight = measurements.Where(m => m.UserId == me && m.MeasurementTypeId == 5).OrderBy(m => ParseDate(m.MeasurementStart)).LastOrDefault();
                        var gs = new GoalSettings
                        {
                            GoalID = id, GoalsDefaultID = (int)id, FitnessProfileID = profile, PopulationID = goal.PopulationId, GoalTypeID = (byte)goal.GoalTypeId,
                            IsDaySpecific = goal.IsDaySpecific, GoalTrackingStart = goal.GoalTrackingStart,
                            ValMetric = Enumerable.Repeat(goal.ValueMetric ?? 0, goal.IsDaySpecific ? 7 : 1).ToList(),
                            ValImperial = Enumerable.Repeat(goal.ValueImperial ?? 0, goal.IsDaySpecific ? 7 : 1).ToList(),
                            StartWeightMetric = goal.GoalTypeId == 5 ? weight?.ValueMetric : null, StartWeightImperial = goal.GoalTypeId == 5 ? weight?.ValueImperial : null
                        };
                        goals.Add(gs);
                        return ("RegisterGoalResult", gs);
                    }
                case "goals/delete": return ("DeleteGoalResult", goals.RemoveAll(x => x.GoalID == Id(b["pGoalId"]) && Owns(x, me)) > 0);
                case "goals/foruser": return ("GetGoalsOverviewForUserResult", Overview(Acc(Id(b["pUserId"]))));
                case "goals/updatetargetweight":
                case "goals/updateall":
                case "goals/updateperday":
                    {
                        var g = route == "goals/updatetargetweight" ? goals.Find(x => x.GoalID == Id(b["goalId"])) : goals.Find(x => x.GoalsDefaultID == Id(b["goalDefaultsId"]));
                        if (g == null || !Owns(g, me))
                            return (route == "goals/updatetargetweight" ? "UpdateWeightGoalValueResult" : route == "goals/updateall" ? "UpdateGoalValueAllDaysResult" : "UpdateGoalValuePerDayResult", false);
                        g.IsDaySpecific = route == "goals/updateperday";
                        g.ValMetric = Values(b["valueMetric"]) ?? g.ValMetric;
                        g.ValImperial = Values(b["valueImperial"]) ?? g.ValImperial;
                        g.GoalTrackingStart = Str(b, "goalTrackingStart") ?? g.GoalTrackingStart;
                        return (route == "goals/updatetargetweight" ? "UpdateWeightGoalValueResult" : route == "goals/updateall" ? "UpdateGoalValueAllDaysResult" : "UpdateGoalValuePerDayResult", true);
                    }
                // Measurements
                case "measurements/registermultiple":
                    foreach (var m in b["pMeasurements"].ToObject<List<Measurement>>())
                    {
                        // A measurement sent again (same id, or same type and time span) replaces the stored one.
                        measurements.RemoveAll(x => x.UserId == me && ((m.MeasurementId != null && x.MeasurementId == m.MeasurementId)
                            || (x.MeasurementTypeId == m.MeasurementTypeId && x.MeasurementSubtypeId == m.MeasurementSubtypeId && x.MeasurementStart == m.MeasurementStart && x.MeasurementEnd == m.MeasurementEnd)));
                        m.UserId = me;
                        m.MeasurementId = m.MeasurementId ?? NextId();
                        m.SynchronizationTime = Now();
                        measurements.Add(m);
                    }
                    return (null, null);
                case "measurements/checkandreturnifanymeasurementschange":
                    {
                        var dates = b["listLastSynDates"].ToObject<List<SyncDate>>();
                        return ("CheckAndReturnIfAnyMeasurementsChangeResult", measurements.Where(m => m.UserId == me && dates.Any(d =>
                            ParseDate(m.MeasurementEnd)?.Date == ParseDate(d.Date)?.Date && ParseDate(m.SynchronizationTime) > (ParseDate(d.LastSynDate) ?? DateTime.MinValue))).ToList());
                    }
                case "measurements/filtered":
                    {
                        var f = Arg<MeasurementsFilter>(b, "pMeasureFilter");
                        var users = f.Users == null || f.Users.Count == 0 ? new List<int> { me } : f.Users;
                        if (users.Any(u => u != me && !Friends(me).Contains(u) && Acc(u).User.IsPublic != true))
                            throw new Fault(400, "Measurements of a private profile");
                        DateTime? start = ParseDate(f.StartDate), end = ParseDate(f.EndDate);
                        // An end date without a time takes in the whole day.
                        if (end != null && end.Value.TimeOfDay == TimeSpan.Zero) end = end.Value.AddDays(1).AddTicks(-1);
                        var found = measurements.Where(m => users.Contains(m.UserId) && (start == null || ParseDate(m.MeasurementStart) >= start) && (end == null || ParseDate(m.MeasurementStart) <= end)
                            && (f.MeasurementType == null || m.MeasurementTypeId == f.MeasurementType) && (f.MeasurementSubtype == null || m.MeasurementSubtypeId == f.MeasurementSubtype)
                            && (f.GoalType == null || Counts(m, f.GoalType.Value))).OrderBy(m => ParseDate(m.MeasurementStart));
                        return ("GetFilteredMeasurementsResult", Window(found, f).ToList());
                    }
                case "measurements/deletehydration":
                    {
                        var gone = b["listHydrations"].ToObject<List<Measurement>>();
                        // Entries never uploaded are not here: afterwards none of them is, which is success.
                        measurements.RemoveAll(x => x.UserId == me && x.MeasurementTypeId == 2 && gone.Any(m => (m.MeasurementId != null && m.MeasurementId == x.MeasurementId) || (m.MeasurementStart == x.MeasurementStart && m.MeasurementEnd == x.MeasurementEnd)));
                        return ("DeleteHydrationResult", true);
                    }
                // Notifications and inbox
                case "notifications/filtered":
                    {
                        var f = Arg<NotificationsFilter>(b, "pFilter");
                        return ("GetFilteredNotificationsResult", Window(NotesSince(me, f.LastSyncTime), f).ToList());
                    }
                case "notifications/delete": return ("DeleteNotificationResult", notes.RemoveAll(n => n.TargetUserID == me && n.NotificationID == Id(b["pNotId"])) > 0);
                case "notifications/savenotificationsetting":
                    {
                        var s = Arg<NotificationSetting>(b, "notificationSetting");
                        var old = noteSettings.GetValueOrDefault(me);
                        s.NotificationSettingID = old?.NotificationSettingID ?? (int)NextId();
                        s.FitnessProfileID = my.User.FitnessProfileId ?? me;
                        s.CreatedDate = old?.CreatedDate ?? DateTime.Now;
                        s.ModifiedDate = DateTime.Now;
                        noteSettings[me] = s;
                        return (null, null);
                    }
                case "inbox/all": return ("GetInboxNotificationsResult", notes.Where(n => n.TargetUserID == me).Reverse().ToList());
            }
            throw new Fault(404, "No such call");
        }

        LoginReturn Register(User u)
        {
            if (string.IsNullOrEmpty(u?.Email) || string.IsNullOrEmpty(u.Password))
                throw new Fault(400, "Email and password are required");
            if (Find(u.Email) != null || accounts.Any(x => Same(x.User.ProfileName, u.ProfileName)))
                throw new Fault(409, "Email or profile name already taken");
            if (u.Devices != null && u.Devices.Any(d => Owner(d.DeviceCode) != null))
                throw new Fault(409, "The device belongs to another user");
            var acc = new Account { User = u, Password = u.Password };
            u.UserId = u.ProfileId = u.FitnessProfileId = NextId();
            u.Password = null;
            u.IsActive = true;
            u.RegistrationDate = Now();
            // No billing here: the user is unpaid, the membership ends when it begins.
            u.SubscriptionExpiration = u.RegistrationDate;
            u.Devices = u.Devices ?? new List<Device>();
            u.Devices.ForEach(d => d.DeviceId = NextId());
            // The app sends the stats in one system (the sign-up sends imperial); the service keeps both.
            u.WeightMetric = u.WeightMetric ?? (u.WeightImperial == null ? null : Math.Round(u.WeightImperial.Value * 0.45359237m, 2));
            u.WeightImperial = u.WeightImperial ?? (u.WeightMetric == null ? null : Math.Round(u.WeightMetric.Value / 0.45359237m, 2));
            u.HeightMetric = u.HeightMetric ?? (u.HeightImperial == null ? null : Math.Round(u.HeightImperial.Value * 2.54m, 2));
            u.HeightImperial = u.HeightImperial ?? (u.HeightMetric == null ? null : Math.Round(u.HeightMetric.Value / 2.54m, 2));
            accounts.Add(acc);
            return Welcome(acc, false);
        }

        LoginReturn SignIn(Login l)
        {
            if (l?.Email == null || !l.Email.Contains('@'))
                throw new Fault(400, "Invalid email format");
            var acc = Find(l.Email) ?? throw new Fault(404, "Specified email not registered");
            bool temp = acc.TempPassword != null && l.OtherTruth == acc.TempPassword;
            if (!temp && l.OtherTruth != acc.Password)
                throw new Fault(401, "Invalid password");
            acc.User.AppAccessDeviceToken = l.AppAccessDeviceToken ?? acc.User.AppAccessDeviceToken;
            acc.User.AppAccessDeviceType = l.AppAccessDeviceType ?? acc.User.AppAccessDeviceType;
            var back = Welcome(acc, temp);
            back.Notifications = Clone<List<Notification>>(NotesSince(acc.User.UserId.Value, l.LastSyncTime));
            return back;
        }

        /// <summary>Opens a session and returns the user, devices, goal settings and notifications.</summary>
        LoginReturn Welcome(Account acc, bool temp)
        {
            int uid = acc.User.UserId.Value;
            string sid = Guid.NewGuid().ToString("N");
            sessions[sid] = (uid, DateTime.Now);
            return new LoginReturn
            {
                IsSucessWithTempPassword = temp, User = UserView(acc, uid), Session = new Session { SessionId = sid, UserId = uid, Start = Now() },
                GoalSettings = goals.Where(g => g.FitnessProfileID == acc.User.FitnessProfileId).ToList(),
                Notifications = Clone<List<Notification>>(notes.Where(n => n.TargetUserID == uid))
            };
        }

        int SessionUser(string sid)
        {
            if (sid == null || !sessions.TryGetValue(sid, out var s) || DateTime.Now - s.Start > SessionLife)
                throw new Fault(403, "Unknown or expired session");
            return s.UserId;
        }

        Account Me(string sid) => Acc(SessionUser(sid));

        Account Acc(int id) => accounts.Find(x => x.User.UserId == id && x.User.IsActive == true) ?? throw new Fault(404, "No such user");

        Account Find(string email) => accounts.Find(x => x.User.IsActive == true && Same(x.User.Email, email));

        Account Owner(string code) => accounts.Find(x => x.User.IsActive == true && x.User.Devices.Any(d => d.DeviceCode == code));

        Group Grp(int id) => groups.Find(g => g.Pop.PopulationId == id) ?? throw new Fault(404, "No such group");

        bool IsLead(Group g, int uid) => g.Members.GetValueOrDefault(uid) is Admin or Creator;

        bool IsMember(Group g, int uid) => g.Members.GetValueOrDefault(uid) is Confirmed or Admin or Creator;

        IEnumerable<int> Members(Group g) => g.Members.Keys.Where(u => IsMember(g, u)).ToList();

        void Lead(Group g, int uid)
        {
            if (!IsLead(g, uid))
                throw new Fault(400, "Only the group's admin may do this");
        }

        bool Owns(GoalSettings g, int uid) => g.PopulationID == null ? g.FitnessProfileID == Acc(uid).User.FitnessProfileId : IsLead(Grp(g.PopulationID.Value), uid);

        List<int> Friends(int uid) => friendships.Where(f => f.Status == Confirmed && (f.From == uid || f.To == uid)).Select(f => f.From == uid ? f.To : f.From).ToList();

        // As the app reads it: 0 none, 1 request sent, 2 friends, 3 ignored, 4 request received.
        byte? Relation(int viewer, int uid) => friendships.Find(f => (f.From == viewer && f.To == uid) || (f.From == uid && f.To == viewer)) is Friendship f
            ? (f.Status == Requested && f.To == viewer ? (byte)4 : f.Status) : (byte)0;

        void Notify(int to, int type, string callback, int? poster, int? population)
        {
            var poser = poster == null ? null : accounts.Find(x => x.User.UserId == poster)?.User;
            notes.Add(new NotificationMessage
            {
                NotificationID = NextId(), AddedOn = Now(), TimeText = Now(), NotificationTypeID = type, CallbackParams = callback, Title = GlobalConverter.ConvertMessageType(type),
                Text = GlobalConverter.ConvertMessageType(type) + (poser == null ? "" : ": " + poser.ProfileName), Thumbnail = poser?.UserPic,
                PosterUserID = poster, PosterPopulationID = population, TargetUserID = to, IsRead = false
            });
        }

        IEnumerable<NotificationMessage> NotesSince(int uid, string since)
        {
            // AddedOn keeps whole seconds, so the second of the last sync is taken in again.
            DateTime from = ParseDate(since)?.AddSeconds(-1) ?? DateTime.MinValue;
            return notes.Where(n => n.TargetUserID == uid && ParseDate(n.AddedOn) >= from).ToList();
        }

        string Picture(JObject b)
        {
            string guid = Guid.NewGuid().ToString("N");
            pictures[guid] = Convert.FromBase64String(Str(b, "pictureBytes"));
            return guid;
        }

        public byte[] PictureBytes(string guid)
        {
            lock (gate)
                return pictures.GetValueOrDefault(guid);
        }

        User UserView(Account acc, int viewer)
        {
            int uid = acc.User.UserId.Value;
            var u = Clone<User>(acc.User);
            u.PopulationsCount = groups.Count(g => IsMember(g, uid));
            u.FriendsCount = Friends(uid).Count;
            u.RelationshipToUser = uid == viewer ? null : Relation(viewer, uid);
            u.FriendsFriends = Friends(uid).Select(f => Mini(Acc(f), viewer)).ToList();
            u.FriendsGroups = groups.Where(g => IsMember(g, uid)).Select(g => MiniG(g, viewer)).ToList();
            u.GoalsOverview = Overview(acc);
            return u;
        }

        MiniUser Mini(Account acc, int viewer)
        {
            var u = acc.User;
            return new MiniUser
            {
                UserId = u.UserId.Value, UserPicThumbnail = u.UserPic, ProfileName = u.ProfileName, About = u.About, RelationshipToUser = Relation(viewer, u.UserId.Value),
                Score = Overview(acc).Score, FullName = (u.FirstName + " " + u.LastName).Trim(), IsPublic = u.IsPublic ?? false,
                Location = new Location { LocationId = u.LocationId ?? 0, City = u.City, State = u.State }
            };
        }

        MiniGroup MiniG(Group g, int viewer)
        {
            var p = g.Pop;
            return new MiniGroup
            {
                GroupId = p.PopulationId.Value, Name = p.Name, MembersCount = Members(g).Count(), GroupPicThumbnail = p.PopulationPic,
                GoalTypes = goals.Where(x => x.PopulationID == p.PopulationId).Select(x => x.GoalTypeID).ToList(), UsersStatus = g.Members.GetValueOrDefault(viewer, Public),
                Leader = accounts.Find(x => x.User.UserId == p.AdminId) is Account lead ? Mini(lead, viewer) : null, IsPublic = p.IsPublic, MsgBoardLocked = p.MsgBoardLocked,
                ApproveNewUsers = p.ApproveMembers, Description = p.Description, UsersInvited = g.Members.Count(m => m.Value == Invited)
            };
        }

        Population PopView(Group g, int viewer)
        {
            var p = Clone<Population>(g.Pop);
            p.MemberCount = Members(g).Count();
            p.Admin = accounts.Find(x => x.User.UserId == p.AdminId) is Account lead ? Mini(lead, viewer) : null;
            p.UsersStatus = g.Members.GetValueOrDefault(viewer, Public);
            p.UsersReceiveMsgNotfFlag = !g.Muted.Contains(viewer);
            p.IsOpen = !p.ApproveMembers;
            return p;
        }

        /// <summary>Today's targets of the user's goals and the day's average score.</summary>
        GoalOverview Overview(Account acc)
        {
            int uid = acc.User.UserId.Value;
            var mine = goals.Where(x => x.FitnessProfileID == acc.User.FitnessProfileId).ToList();
            var o = new GoalOverview { UserId = uid, Score = mine.Count == 0 ? 0 : Math.Round(mine.Average(x => Score(uid, x, DateTime.Today)), 2) };
            foreach (var x in mine)
            {
                decimal met = Target(x.ValMetric, DateTime.Today), imp = Target(x.ValImperial, DateTime.Today);
                switch (x.GoalTypeID)
                {
                    case 1: o.CalorieBurnMetric = met; o.CalorieBurnImperial = imp; break;
                    case 2: o.HydrationMetric = met; o.HydrationImperial = imp; break;
                    case 3: o.SleepMetric = met; o.SleepImperial = imp; break;
                    case 4: o.TotalStepsMetric = met; o.TotalStepsImperial = imp; break;
                    case 5: o.TargetWeightMetric = met; o.TargetWeightImperial = imp; break;
                    case 6: o.ActivityMetric = met; o.ActivityImperial = imp; break;
                }
            }
            return o;
        }

        /// <summary>The goal's target on a day: one value, or one per day from Monday.</summary>
        static decimal Target(List<decimal> values, DateTime day) =>
            values == null || values.Count == 0 ? 0 : values.Count == 7 ? values[((int)day.DayOfWeek + 6) % 7] : values[0];

        /// <summary>Whether a measurement counts towards a goal type (GoalType to MeasurementType, nutrition by subtype).</summary>
        static bool Counts(Measurement m, int goalType) => goalType switch
        {
            1 => m.MeasurementTypeId == 6, 2 => m.MeasurementTypeId == 2, 3 => m.MeasurementTypeId == 3, 4 => m.MeasurementTypeId == 4,
            5 => m.MeasurementTypeId == 5, 6 => m.MeasurementTypeId == 1, _ => m.MeasurementTypeId == 10 && m.MeasurementSubtypeId == goalType - 2
        };

        /// <summary>A user's score (0-100) for a goal on a day: the day's total against the target, or for weight how near
        /// the last weight is to it.</summary>
        decimal Score(int uid, GoalSettings g, DateTime day)
        {
            decimal target = Target(g.ValMetric, day);
            var mine = measurements.Where(m => m.UserId == uid && Counts(m, g.GoalTypeID) && ParseDate(m.MeasurementStart) is DateTime t && t < day.Date.AddDays(1)).ToList();
            if (g.GoalTypeID == 5)
            {
                decimal? last = mine.OrderBy(m => ParseDate(m.MeasurementStart)).LastOrDefault()?.ValueMetric;
                return target <= 0 || last == null || last <= 0 ? 0 : Math.Round(100 * Math.Min(target, last.Value) / Math.Max(target, last.Value), 2);
            }
            decimal sum = mine.Where(m => ParseDate(m.MeasurementStart)?.Date == day.Date).Sum(m => m.ValueMetric ?? 0);
            return target <= 0 ? 0 : Math.Round(Math.Min(100, 100 * sum / target), 2);
        }

        static IEnumerable<T> Window<T>(IEnumerable<T> items, GenericFilter f) =>
            f.NoWindowFilter || f.WindowSize <= 0 ? items : items.Skip(f.WindowOffset * f.WindowSize).Take(f.WindowSize);

        static List<decimal> Values(JToken t) =>
            t == null || t.Type == JTokenType.Null ? null : (t.Type == JTokenType.Array ? t.Select(v => v.ToString()) : new[] { t.ToString() }).Select(ParseDecimal).ToList();

        static decimal ParseDecimal(string s) =>
            decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : decimal.Parse(s, NumberStyles.Number, CultureInfo.CurrentCulture);

        /// <summary>Reads a date the app sent: the server format, any invariant form (with milliseconds too), or the
        /// sender's culture form.</summary>
        public static DateTime? ParseDate(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            if (DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                return d;
            return null;
        }

        static string Now() => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);

        int NextId() => ++lastId;

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>An id sent as a number or a numeric string.</summary>
        static int Id(JToken t) => t == null || t.Type == JTokenType.Null ? throw new FormatException("Missing id") : (int)long.Parse(t.ToString(), CultureInfo.InvariantCulture);

        static string Str(JObject b, string key) => b[key] == null || b[key].Type == JTokenType.Null ? null : b[key].ToString();

        static T Arg<T>(JObject b, string key) where T : class =>
            (b[key] == null || b[key].Type == JTokenType.Null ? null : b[key].ToObject<T>()) ?? throw new FormatException("Missing " + key);

        static T Clone<T>(object x) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(x));
    }
}
