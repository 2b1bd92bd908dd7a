/*
 * A bound, sticky Android service that runs sync work on background threads and reports each
 * outcome as a broadcast whose action is one of the constants below; failures add the exception
 * text under the extra key "Exception". Clients bind, take the instance from
 * CommunicationServiceBinder and call its public methods directly. GetFriends chains into
 * GetTeams, which chains into GetMeasurements, each on its own thread. Device epoch data goes
 * through RetrievedDataList into local measurement tables, then SyncDone stores the battery level
 * and SaveSyncDate pushes dirty goals and measurements to the server. Shared state lives in static
 * GlobalBundle fields, not in the service.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Android.App;
using Android.Util;
using Android.Widget;
using GalriVel;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace DalveTia
{
    /// <summary>
    /// Returned from OnBind so a bound client can cast the IBinder back and reach the running
    /// service through Service.
    /// </summary>
    public class CommunicationServiceBinder : Binder
    {
        readonly CommunicationService service;

        public CommunicationServiceBinder(CommunicationService service)
        {
            this.service = service;
        }

        public CommunicationService Service { get { return service; } }
    }
    [Service]
    public class CommunicationService : Service
    {
        /// <summary>
        /// Broadcast action names; a receiver must register for these exact strings. Each _FAIL
        /// action carries the exception message as a string extra named "Exception".
        /// </summary>
        public const string ACTION_LOGIN_SUCCESS = "ACTION_LOGIN_SUCCESS";
        public const string ACTION_LOGIN_FAIL = "ACTION_LOGIN_FAIL";
        public const string ACTION_GETFRIENDS_SUCCESS = "ACTION_GETFRIENDS_SUCCESS";
        public const string ACTION_GETFRIENDS_FAIL = "ACTION_GETFRIENDS_FAIL";
        public const string ACTION_GETTEAMS_SUCCESS = "ACTION_GETTEAMS_SUCCESS";
        public const string ACTION_GETTEAMS_FAIL = "ACTION_GETTEAMS_FAIL";
        public const string ACTION_SAVEMEASUREMENTS_SUCCESS = "ACTION_SAVEMEASUREMENTS_SUCCESS";
        public const string ACTION_SAVEMEASUREMENTS_FAIL = "ACTION_SAVEMEASUREMENTS_FAIL";
        public const string ACTION_SYNCMEASUREMENTS_SUCCESS = "ACTION_SYNCMEASUREMENTS_SUCCESS";
        public const string ACTION_SYNCMEASUREMENTS_FAIL = "ACTION_SYNCMEASUREMENTS_FAIL";
        public const string ACTION_SAVEGOALS_SUCCESS = "ACTION_SAVEGOALS_SUCCESS";
        public const string ACTION_SAVEGOALS_FAIL = "ACTION_SAVEGOALS_FAIL";
        public const string ACTION_CONNECTEDTODEVICE_SUCCESS = "ACTION_CONNECTEDTODEVICE_SUCCESS";
        public const string ACTION_BLUETOOTHSCAN_TIMEOUT = "ACTION_BLUETOOTHSCAN_TIMEOUT";

        private GalriVel.ServiceHandler svcHandler;
        private IBinder binder;
        public CommunicationService()
        { 
        }
        public override IBinder OnBind(Intent intent)
        {
            // A new binder is built on each bind, but it only wraps this instance, so every client
            // reaches the same service.
            binder = new CommunicationServiceBinder(this);
            return binder;
        }
        public override void OnCreate()
        {
            base.OnCreate();
            svcHandler = GalriVel.ServiceHandler.Instance;
        }
        public override Android.App.StartCommandResult OnStartCommand(Intent intent, Android.App.StartCommandFlags flags, int startId)
        {
            // Sticky asks Android to recreate the service after it is killed, possibly with a null
            // intent; this method does not read the intent.
            return StartCommandResult.Sticky;
        }
        /// <summary>
        /// Stores the result of a login made elsewhere: it reads GlobalBundle.loginReturn and
        /// GlobalBundle.login instead of calling the server, so both must be set before this call.
        /// </summary>
        public void Login()
        {
            Thread loginThread = new Thread(() =>
            {
                try
                {
                    LoginReturn loginReturn = GlobalBundle.loginReturn;
                    // When the login is not the previous user, the local database is dropped and
                    // rebuilt and the sync date cleared, so the next SaveSyncDate starts from
                    // today rather than from another user's date.
                    if (!GlobalBundle.isLastUser)
                    {
                        DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
                        DatabaseHelper.CreateDatabase();
                        UserDefaultsHelper.SetServiceSyncDate(string.Empty);
                    }
                    DBDirtyFlags dirtyFlags = DatabaseHelper.GetDirtyFlags();
                    // Server goals are applied only when no local goal edits are pending; while
                    // the dirty flag is set, local goals win and SaveSyncDate uploads them later.
                    if (loginReturn.GoalSettings != null && !dirtyFlags.IsGoalDirty)
                    {
                        MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
                        GlobalBundle.goalSettings = loginReturn.GoalSettings;
                    }
                    DBUser user = Converter.ToDBContract(loginReturn.User);
                    // The password comes from the login request; SaveSyncDate reads it back from
                    // the stored user to log in again when there is no session.
                    user.Password = GlobalBundle.login.OtherTruth;
                    DatabaseHelper.InsertOrUpdateUser(user);
                    List<Device> devices = loginReturn.User.Devices;

                    // A null device list is treated as empty.
                    foreach (var device in devices ?? new List<Device>())
                    {
                        DbDevice dbDevice = Converter.ToDBContract(device);
                        DatabaseHelper.InsertOrUpdateDevice(dbDevice);
                    }
                    UserDefaultsHelper.SetUserEmail(GlobalBundle.login.Email);
                    UserDefaultsHelper.SetUserPassword(GlobalBundle.login.OtherTruth);
                    List<GalriVel.Notification> ntfictions = loginReturn.Notifications;
                    // Notifications are replaced as a whole, not merged. If Notifications is null,
                    // Select throws and the catch sends ACTION_LOGIN_FAIL.
                    DatabaseHelper.DeleteNotifications();
                    List<DbNotification> notifications = ntfictions.Select(Converter.ToDbNotification).ToList();
                    DatabaseHelper.InsertNotifications(notifications);
                    BroadcastUpdate(ACTION_LOGIN_SUCCESS);
                }
                catch (Exception ex)
                {
                    // A failure ends the thread at that step; steps already done, such as a
                    // recreated database, stay in place.
                    BroadcastUpdate(ACTION_LOGIN_FAIL, "Exception", ex.Message);
                }
            });
            loginThread.Start();
        }
        public void GetMeasurements(int userId, string sessionId)
        {
            string measurementsSyncStatus = UserDefaultsHelper.GetMeasurementSyncStatus();
            // The sync is skipped only when the stored status is exactly "True"; any other value,
            // null and empty included, starts a background sync.
            if (measurementsSyncStatus != "True")
            {
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        MeasurementsHelper.SyncMeasurementsWithLocalDB(this);
                        BroadcastUpdate(ACTION_SYNCMEASUREMENTS_SUCCESS);
                    }
                    catch (Exception ioe)
                    {
                        // The inner exception is appended after a newline; when there is none, the
                        // text after the newline is blank.
                        string message = ioe.Message + "\n" + ioe.InnerException;
                        System.Console.Write(message);
                        BroadcastUpdate(ACTION_SYNCMEASUREMENTS_FAIL, "Exception", message);
                    }
                });
                thread.Start();
            }
        }
        public void GetFriends()
        {
            Thread getFriendsThread = new Thread(() =>
            {
                try
                {
                    // Needs GlobalBundle.session; if it is null the access throws and the thread
                    // sends ACTION_GETFRIENDS_FAIL.
                    List<MiniUser> users = ServiceHandler.Instance.GetFriends(GlobalBundle.session.SessionId);
                    List<DalveTia.DbFriend> dbFirends = users.Select(friend => new DbFriend
                    {
                        UserId = friend.UserId,
                        ProfileName = friend.ProfileName,
                        UserPicThumbnail = friend.UserPicThumbnail,
                        About = friend.About,
                        Score = friend.Score,
                        RelationshipToUser = friend.RelationshipToUser
                    }).ToList();

                    // The friends table is replaced by the server list, so friends missing from
                    // the list are removed locally.
                    DatabaseHelper.DeleteAndInsertFriendsInDB(dbFirends);
                    // GetTeams starts its own thread and returns at once, so
                    // ACTION_GETFRIENDS_SUCCESS usually goes out before teams are fetched, and a
                    // teams failure does not turn this into a friends failure.
                    GetTeams();
                    BroadcastUpdate(ACTION_GETFRIENDS_SUCCESS);
                }
                catch (Exception ex)
                {
                    BroadcastUpdate(ACTION_GETFRIENDS_FAIL, "Exception", ex.Message);
                }
            });
            getFriendsThread.Start();
        }
        public void GetTeams()
        {
            // Both lists are captured by the thread lambda; teams is replaced by the server result
            // before it is read.
            List<MiniGroup> teams = new List<MiniGroup>();
            List<DbMiniGroup> dbTeamsList = new List<DbMiniGroup>();

            Thread getTeamsListThread = new Thread(() =>
            {
                try
                {
                    teams = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                    foreach (MiniGroup group in teams)
                    {
                        dbTeamsList.Add(Converter.ToDbContract(group));
                    }
                    DatabaseHelper.DeleteAndInsertTeamsInDB(dbTeamsList);
                    // A missing local user id becomes 0 through GetValueOrDefault. GetMeasurements
                    // may start another thread, so the teams success broadcast does not wait for
                    // measurements.
                    GetMeasurements(GlobalBundle.localUser.UserId.GetValueOrDefault(), GlobalBundle.session.SessionId);
                    BroadcastUpdate(ACTION_GETTEAMS_SUCCESS);
                }
                catch (Exception ex)
                {
                    BroadcastUpdate(ACTION_GETTEAMS_FAIL, "Exception", ex.Message);
                }
            });
            getTeamsListThread.Start();
        }
        public void DeviceDisconnected(string parameter)
        {
            // Only an active scan is stopped; nothing else here reacts to the disconnect.
            if (BluetoothLEManager.Current.IsScanning)
            {
                BluetoothLEManager.Current.StopScanningForDevices();
            }
        }
        /// <summary>
        /// Stores one epoch as steps, sleep and calorie measurements. Battery is not stored here;
        /// RetrievedDataList passes the last epoch's battery to SyncDone.
        /// </summary>
        void RetrievedData(int steps, int calories, int sleep, int battery, DateTime start, DateTime end, string identifier, bool isEnd = false, bool isStart = false)
        {
            // isStart marks the first epoch of a transfer and sends an early connected broadcast;
            // another goes out after the whole list.
            if (isStart)
            {
                BroadcastUpdate(ACTION_CONNECTEDTODEVICE_SUCCESS);
            }
            // Without a local user the readings are stored under user id 0.
            int localUserId = 0;
            if (GlobalBundle.localUser != null)
            {
                localUserId = GlobalBundle.localUser.UserId.GetValueOrDefault();
            }
            MeasurementsHelper.InsertSteps(steps, start, end, localUserId, identifier, isEnd);
            MeasurementsHelper.InsertSleepMovements(sleep, start, end, localUserId, identifier, isEnd);
            MeasurementsHelper.InsertCalories(calories, start, end, localUserId, identifier, isEnd);
        }
        void RetrievedDataList(List<EpochData> epochDataList)
        {
            // Runs on a thread-pool task so the caller is not blocked by the inserts; the epochs
            // are stored one by one in list order.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                foreach (var epochData in epochDataList)
                {
                    RetrievedData(epochData.Steps, epochData.Calories, epochData.Sleep, epochData.Battery, epochData.Start, epochData.End, epochData.Identifier,
                        epochData.IsEnd, epochData.IsStart);
                }
                BroadcastUpdate(ACTION_CONNECTEDTODEVICE_SUCCESS);
                // Last() throws on an empty list, which faults the task before SyncDone runs.
                SyncDone(epochDataList.Last().Battery);
            });
        }
        void SyncDone(int battery)
        {
            UserDefaultsHelper.SetBatteryLevel(battery.ToString());
            // SyncDone hands off from device transfer to server upload; the upload picks its
            // starting day from the stored service sync date.
            SaveSyncDate(System.DateTime.Now.ToString());
        }
        void ScanTimeout()
        {

            // Three cases: no connected device and no scan resets the manager; a running scan is
            // stopped; connected but idle changes nothing. The timeout broadcast is sent in all
            // three.
            if (BluetoothLEManager.Current.ConnectedDevices.Count == 0 && !BluetoothLEManager.Current.IsScanning)
            {
                BluetoothLEManager.Reset();
            }

            else
              if (BluetoothLEManager.Current.IsScanning)
            {
                BluetoothLEManager.Current.StopScanningForDevices();
            }
            BroadcastUpdate(ACTION_BLUETOOTHSCAN_TIMEOUT);
        }
        public void SaveSyncDate(string date)
        {
            // The manager is reset first; the scan check then stops any scan still running on the
            // current manager.
            BluetoothLEManager.Reset();
            if (BluetoothLEManager.Current.IsScanning)
            {
                BluetoothLEManager.Current.StopScanningForDevices();
            }
            // With no network, session or local user it returns without uploading and without
            // broadcasting, so listeners get neither success nor fail.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                return;
            }
            if (GlobalBundle.session == null || GlobalBundle.localUser == null)
            {
                return;
            }

            Thread syncThread = new Thread(() =>
            {
                try
                {
                    // Pending goal edits are uploaded before measurements.
                    var dtFlags = DatabaseHelper.GetDirtyFlags();
                    if (dtFlags.IsGoalDirty)
                    {
                        // Goalsettings
                        DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
                        // Goals
                        DbGoal goalSteps = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                        DbGoal goalHydration = DatabaseHelper.GetGoals(DBEnums.GoalType.Hydration);
                        DbGoal goalCalBurn = DatabaseHelper.GetGoals(DBEnums.GoalType.CalorieBurn);
                        DbGoal goalActivity = DatabaseHelper.GetGoals(DBEnums.GoalType.Activity);
                        DbGoal goalSleep = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);
                        DbGoal goalWeight = DatabaseHelper.GetGoals(DBEnums.GoalType.Weight);
                        DbGoal goalGrain = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionGrain);
                        DbGoal goalFruit = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionFruit);
                        DbGoal goalDairy = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionDairy);
                        DbGoal goalVegetable = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionVegetable);
                        DbGoal goalProtein = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionProtein);
                        // Save Goals
                        MeasurementsHelper.SaveGoalsOnCloud(goalSettings, goalSteps, goalHydration, goalCalBurn, goalActivity, goalSleep, goalWeight, goalGrain,
                            goalFruit, goalDairy, goalVegetable, goalProtein, GlobalBundle.IsNutritionGoalsSet, this);
                        // The dirty flag is cleared only after the cloud save returns without
                        // throwing, so a failed upload leaves goals dirty for the next sync.
                        dtFlags.IsGoalDirty = false;
                        DatabaseHelper.InsertOrUpdateDirtyFlags(dtFlags);
                    }
                    // Measurements
                    var savedDate = UserDefaultsHelper.GetServiceSyncDate();
                    // Defaults to midnight today, used when no sync date is stored.
                    var syncDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 0, 0, 0);

                    // A stored date is cut to midnight of its day; a value parsed as 14:30 on a
                    // day becomes 00:00 of that day. Convert.ToDateTime parses with the current
                    // culture.
                    if (!string.IsNullOrEmpty(savedDate))
                    {
                        var savedDateTime = Convert.ToDateTime(savedDate);
                        syncDate = new System.DateTime(savedDateTime.Year, savedDateTime.Month, savedDateTime.Day, 0, 0, 0);
                    }

                    // The midnight date goes to MeasurementsHelper.GetStartTime, whose result
                    // bounds which local measurements are read.
                    DateTime startTime = MeasurementsHelper.GetStartTime(syncDate);

                    var measurements = DatabaseHelper.GetMeasurementsFromStartDate(startTime);
                    var serviceMeasurements = new List<GalriVel.Measurement>();
                    // The session was checked before the thread started; this branch covers it
                    // becoming null since then and logs in again with the stored email and
                    // password.
                    if (GlobalBundle.session == null)
                    {
                        var user = DatabaseHelper.GetCurrentUser();
                        GalriVel.Login login = new GalriVel.Login
                        {
                            Email = user.Email,
                            OtherTruth = user.Password,
                            CallerApp = ((int)CallerApps.ObbeTec).ToString(),
                            AppAccessDeviceType = (byte)Device.DeviceAccessType.Android
                        };
                        // The device token is sent only when one is stored.
                        if (UserDefaultsHelper.GetDeviceToken() != string.Empty)
                        {
                            login.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();
                        }
                        LoginReturn ret = ServiceHandler.Instance.Login(login);
                        var session = ret.Session;
                        // Without a session or user in the reply nothing is stored, and the loop
                        // below then throws on GlobalBundle.session, ending in
                        // ACTION_SAVEMEASUREMENTS_FAIL.
                        if (session != null && ret.User != null)
                        {
                            GlobalBundle.session = session;
                            List<Device> devices = ret.User.Devices;
                            // Local devices are replaced by the server list, and cleared when that
                            // list is empty.
                            DatabaseHelper.DeleteAllDevices();
                            if (devices != null && devices.Count > 0)
                            {
                                foreach (var dbdevice in devices.Select(Converter.ToDBContract))
                                {
                                    DatabaseHelper.InsertOrUpdateDevice(dbdevice);
                                }
                            }
                        }
                    }
                    foreach (DbMeasurement measurement in measurements)
                    {
                        Measurement m = Converter.ToServiceContract(measurement);
                        // Every measurement is tagged with the session's user id, whatever the
                        // local record held.
                        m.UserId = GlobalBundle.session.UserId;

                        // The device is matched by DeviceCode in the local user's device list;
                        // with no match, m keeps the DeviceId the converter gave it.
                        Device device =
                                GlobalBundle.localUser.Devices.FirstOrDefault(item => item.DeviceCode == measurement.DeviceCode);
                        if (device != null)
                        {
                            m.DeviceId = device.DeviceId;
                        }
                        // A subtype of 0 is sent as null, meaning no subtype.
                        if (m.MeasurementSubtypeId == 0 && m.MeasurementSubtypeId != null)
                        {
                            m.MeasurementSubtypeId = null;
                        }
                        serviceMeasurements.Add(m);
                    }
                    // All measurements go in one call, even when the list is empty.
                    ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, serviceMeasurements);
                    BroadcastUpdate(ACTION_SAVEMEASUREMENTS_SUCCESS);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Measurements not saved, reason " + e.Message);
                    BroadcastUpdate(ACTION_SAVEMEASUREMENTS_FAIL, "Exception", e.Message);
                }
            });
            syncThread.Start();
        }
        void BroadcastUpdate(string action)
        {
            // The intent carries only the action, so every receiver registered for that action
            // gets it.
            Intent intent = new Intent(action);
            SendBroadcast(intent);
        }
        void BroadcastUpdate(string action, string key, string value)
        {
            Intent intent = new Intent(action);
            // The failure methods use this with key "Exception" and the error message as value.
            intent.PutExtra(key, value);
            SendBroadcast(intent);
        }
    }
}
