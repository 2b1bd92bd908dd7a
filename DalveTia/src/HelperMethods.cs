using Android.App;
using Android.Content.PM;
using Com.Nostra13.Universalimageloader.Core;
using Pivotal.Core;
using GalriVel;
using System;
using System.Text;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Com.Nostra13.Universalimageloader.Utils;
using Android.Widget;
using Android.Graphics;
using AndroidHUD;
using Android.Content;
using Android.OS;
using Android.Net;
using Android.Views;


namespace DalveTia
{
    /// <summary>
    /// Stateless helpers shared across screens. Several members read GlobalBundle state that a
    /// successful login fills in.
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// Determines whether this instance is network available the specified context.
        /// </summary>
        /// <returns><c>true</c> if this instance is network available the specified context; otherwise, <c>false</c>.</returns>
        /// <param name="context">Context.</param>
        public static bool IsNetworkAvailable(Activity context, bool isShowAlert = false)
        {
            // Only the active network counts. If there is no active network, info is null and the
            // method returns false.
            var conMgr = (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);
            var info = conMgr.ActiveNetworkInfo;
            if (info != null && info.IsConnected)
            {
                return true;
            }
            // The alert is posted to the UI thread, so this check can be called from a background
            // thread. The method still returns false straight away and does not wait for the
            // dialog.
            if (isShowAlert) {
                context.RunOnUiThread(() => {
                    AlertDialog.Builder alert = new AlertDialog.Builder(context);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    // The empty handler gives the button a listener. Pressing it only closes the
                    // dialog.
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });
            }        
            return false;
        }


        /// <summary>
        /// This overload uses the application context, so it needs no Activity. It cannot show an
        /// alert, and isShowAlert is passed on but never read.
        /// </summary>
        public static bool IsNetworkConnectionOn(bool isShowAlert = false)
        {
            return HelperMethods.IsNetworkConnectionOn(Android.App.Application.Context.ApplicationContext, isShowAlert);
        }

        public static bool IsNetworkConnectionOn(Context context, bool isShowAlert = false)
        {
            var conMgr = (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);
            var info = conMgr.ActiveNetworkInfo;
            if (info != null && info.IsConnected)
            {
                return true;
            }
            return false;
        }

        public static bool IsNetworkReachable()
        {
            try
            {
                // Sends one ping and waits for it to finish. An exit code of 0 means reachable.
                // This blocks the calling thread, so keep it off the UI thread.
                Java.Lang.Process process = Java.Lang.Runtime.GetRuntime().Exec("ping -c 1 www.google.com");
                return process.WaitFor() == 0;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Converts a string to a date time.
        /// </summary>
        /// <returns>The date time.</returns>
        /// <param name="date">Date.</param>
        public static DateTime StringToDateTime(string date)
        {
            // Three formats are tried in order: culture-dependent parsing first, then the two
            // local-DB formats under the invariant culture. If all three fail, the last exception
            // escapes to the caller. A null date throws at Trim.
            try
            {
                return Convert.ToDateTime(date.Trim());
            }
            catch (Exception)
            {
                try
                {
                    return DateTime.ParseExact(date.Trim(), UserDefaultsHelper.DATE_FORMAT_SAVE_TO_LOCAL_DB1, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return DateTime.ParseExact(date.Trim(), UserDefaultsHelper.DATE_FORMAT_SAVE_TO_LOCAL_DB2, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Profile pictures are addressed by guid. For example, "abc" becomes PROFILE_PICTURE_URL +
        /// "abc.jpg".
        /// </summary>
        static string GetUrl(string guid)
        {
            return GlobalBundle.PROFILE_PICTURE_URL + guid + ".jpg";
        }

        public static void DisplayImage(string imageName, int imageResourceId, View parent, bool clearCache = false)
        {
            // A missing parent or view lookup failure is ignored, so a missing picture never
            // breaks the screen.
            if (parent != null)
            {
                try
                {
                    var imageView = parent.FindViewById<ImageView>(imageResourceId);
                    DisplayImage(imageName, imageView, clearCache);
                }
                catch
                {
                    
                }
            }
        }

        public static void DisplayImage(string imageName, ImageView imageView, bool clearCache = false)
        {
            // Null or empty names are skipped, so the view keeps whatever it showed before.
            if (!String.IsNullOrEmpty(imageName))
            {
                try
                {
                    var url = GetUrl(imageName);
                    // Both caches must be cleared. Otherwise a replaced picture at the same URL
                    // would still be served from memory or disk.
                    if (clearCache)
                    {
                        MemoryCacheUtils.RemoveFromCache(url, ImageLoader.Instance.MemoryCache);
                        DiskCacheUtils.RemoveFromCache(url, ImageLoader.Instance.DiskCache);
                    }
                    ImageLoader.Instance.DisplayImage(url, imageView);
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Downloads synchronously and lets network errors propagate. An empty response gives null,
        /// not an empty bitmap.
        /// </summary>
        public static Bitmap GetBitmap(string filename)
        {
            Bitmap bitmap = null;
            string url = GetUrl(filename);
            using (var client = new WebClient())
            {
                var data = client.DownloadData(url);
                if (data != null && data.Length > 0)
                {
                    bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Determines whether this instance is kit kat with step counter.
        /// L0 Step detectors and step counters
        /// 
        /// API level 19 allows access to low-power fitness tracking hardware, including a step detector and a step counter. 
        /// A step detector triggers an event each time the user takes a step, and a step counter triggers an event with the total number of steps taken since the last system boot. 
        /// An app can use these sensors to create detailed sets of fitness data.
        /// 
        /// As this hardware is low-power by design, you should choose to use the step detector or step counter at any time instead of the general GPS location sensor, which is higher-power. 
        /// The step detector and counter sensors live in a wake-up sensor hub which enables them to constantly detect steps while the application processor is asleep. 
        /// There is no need to write an application to access this sensor hub. 
        /// For applications running in a kernel with the sensor drivers, the operating system automatically accesses the low-power sensor hub and delivers the data to your app; 
        /// for applications in a kernel without the sensor drivers, the operating system instead uses the accelerometer sensor and consumes more power.
        /// </summary>
        /// <returns><c>true</c> if this instance is kit kat with step counter; otherwise, <c>false</c>.</returns>
        /// <param name="pm">Pm.</param>
        public static bool IsKitKatWithStepCounter(PackageManager pm)
        {
            int currentapiVersion = (int)Build.VERSION.SdkInt;
            // Both the counter and the detector sensors are required, not just one.
            if (currentapiVersion >= (int)BuildVersionCodes.Kitkat && pm.HasSystemFeature(PackageManager.FeatureSensorStepCounter) && pm.HasSystemFeature(PackageManager.FeatureSensorStepDetector))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the current culture's full day and month names. Metric users get day before month,
        /// for example "Monday 5 March". Imperial users get "Monday March 5".
        /// </summary>
        public static string DateString
        {
            get
            {
                var dayWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(DateTime.Now.DayOfWeek);
                var month = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month);
                var day = DateTime.Now.Day;
                if (UserDefaultsHelper.GetMeasurementUnit() != "Imperial")
                {
                    return dayWeek + " " + day + " " + month;
                }
                return dayWeek + " " + month + " " + day;
            }
        }





        /// <summary>
        /// Gets the date staring.
        /// </summary>
        /// <returns>The date staring.</returns>
        /// <param name="date">Date.</param>
        public static string GetDateStaring(DateTime date)
        {
            var dayWeek = date.ToString("ddd");
            var month = date.ToString("MMM");
            var day = date.Day;
            // Same ordering rule as DateString, but with abbreviated names from the thread's
            // culture.
            if (UserDefaultsHelper.GetMeasurementUnit() != "Imperial")
            {
                return dayWeek + " " + day + " " + month;
            }
            return dayWeek + " " + month + " " + day;
        }

        /// <summary>
        /// Formats the steps.
        /// </summary>
        /// <returns>The steps.</returns>
        /// <param name="steps">Steps.</param>
        public static string FormatSteps(long steps)
        {
            // "N0" adds culture group separators with no decimals. For example, 12345 becomes
            // "12,345" in en-US.
            return steps.ToString("N0");
        }


        /// <summary>
        /// Base64 of the UTF-8 bytes. Null text throws.
        /// </summary>
        public static string encode(string text)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            return System.Convert.ToBase64String(bytes);
        }


        /// <summary>
        /// Determines whether this instance is same day the specified date1 date2.
        /// </summary>
        /// <returns><c>true</c> if this instance is same day the specified date1 date2; otherwise, <c>false</c>.</returns>
        /// <param name="date1">Date1.</param>
        /// <param name="date2">Date2.</param>
        public static bool isSameDay(DateTime date1, DateTime date2)
        {
            // Compares calendar date only. Time of day and Kind are ignored.
            return date1.Year == date2.Year &&
                             date1.DayOfYear == date2.DayOfYear;
        }

        /// <summary>
        /// Empty input and unparsable input both return 0, so callers cannot tell them from a real
        /// zero. Parsing uses the current culture.
        /// </summary>
        public static float GetNumberRepresentation(string realNumber)
        {
            if (string.IsNullOrEmpty(realNumber) == true)
                return 0;
            else
            {
                float value;

                float.TryParse(realNumber, out value);

                return value;
            }
        }

        /// <summary>
        /// Tries Relogin
        /// </summary>
        /// <returns><c>true</c>, Relogin successful.</returns>
        public static bool tryRelogin()
        {
            try
            {
                // Uses the stored credentials of the current user. Any exception here, including a
                // missing user, ends in false.
                DBUser dbUser = DatabaseHelper.GetCurrentUser();
                Login login = new Login()
                {
                    Email = dbUser.Email,
                    OtherTruth = dbUser.Password,
                    CallerApp = ((int)GalriVel.CallerApps.ObbeTec).ToString(),
                    AppAccessDeviceType = (byte)GalriVel.Device.DeviceAccessType.Android
                };
                var registrationId = UserDefaultsHelper.GetDeviceToken();
                // The device token is only sent when one is stored.
                if (registrationId != string.Empty)
                {
                    login.AppAccessDeviceToken = registrationId;
                }
                var res = ServiceHandler.Instance.Login(login);
                // Global session state is replaced only when both session and user come back.
                if (res.Session != null && res.User != null)
                {
                    GlobalBundle.session = res.Session;
                    GlobalBundle.localUser = res.User;
                    GlobalBundle.loginReturn = res;

                    var devices = res.User.Devices;
                    // Local devices are wiped before reinserting, so the table mirrors the server
                    // list. An empty or null list leaves no devices.
                    DatabaseHelper.DeleteAllDevices();
                    if (devices != null && devices.Count > 0)
                    {
                        var dbDevices = devices.Select(Converter.ToDBContract);
                        foreach (var dbDevice in dbDevices)
                        {
                            DatabaseHelper.InsertOrUpdateDevice(dbDevice);
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            { Console.WriteLine(e.ToString()); }
            return false;
        }

        /// <summary>
        /// Shows the indicator syncing.
        /// </summary>
        public static void ShowIndicatorSyncing(ProgressBar spinnerImgSyncing)
        {
            if (spinnerImgSyncing != null)
            {
                spinnerImgSyncing.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides the indicator syncing.
        /// </summary>
        public static void HideIndicatorSyncing(ProgressBar spinnerImgSyncing)
        {
            if (spinnerImgSyncing != null)
            {
                spinnerImgSyncing.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Calculates the step distance based on user height
        /// </summary>
        /// <returns>returns step distance</returns>
        /// <param name="height">Height.</param>
        public static int calculateStepDistance(int height)
        {
            if (height < 145)
            {
                return 45;
            }
            if (height >= 145 && height < 165)
            {
                return 55;
            }
            if (height >= 165 && height < 180)
            {
                return 65;
            }
            if (height >= 180 && height < 195)
            {
                return 75;
            }
            if (height >= 195)
            {
                return 85;
            }
            return 65;
        }

        /// <summary>
        /// Returns 0 when the steps goal is off. Otherwise it takes the highest daily steps goal of
        /// the week and scales it by the user's step length.
        /// </summary>
        public static int getStepGoal()
        {
            int stepGoalSteps = 0;
            var goalSettings = DatabaseHelper.GetGoalSettings();
            if (goalSettings.IsStepsGoalOn)
            {
                //step goal on
                var stepsGoals = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                List<float> goalsDist = new List<float>();
                goalsDist.Add(stepsGoals.MondayValue);
                goalsDist.Add(stepsGoals.TuesdayValue);
                goalsDist.Add(stepsGoals.WednesdayValue);
                goalsDist.Add(stepsGoals.ThursdayValue);
                goalsDist.Add(stepsGoals.FridayValue);
                goalsDist.Add(stepsGoals.SaturdayValue);
                goalsDist.Add(stepsGoals.SundayValue);
                int stepGoal = (int)goalsDist.Max();

                var user = DatabaseHelper.GetCurrentUser();
                var userHeight = (int)user.Height;
                int stepGoalDistance = calculateStepDistance(userHeight);
                // For example, a goal of 10000 with step length 65 gives 10000 * 65 / 10000 =
                // 65.0. The int product can overflow for very large goals.
                float distanceInMiles = stepGoal * stepGoalDistance / 10000f;
                stepGoalSteps = (int)distanceInMiles;
                // Rounds half up. 64.5 becomes 65 and 64.49 becomes 64.
                float examine = distanceInMiles - stepGoalSteps;
                if (examine >= 0.5)
                {
                    stepGoalSteps = stepGoalSteps + 1;
                }
            }

            return stepGoalSteps;
        }

        public static FlowerProgress getProgress(DateTime date)
        {
            var goalValues = DatabaseHelper.GetGoalValuesForDate(date);
            // Passing null as the third argument lets the helper pick its own default.
            var dailyProgress = DatabaseHelper.GetDailyProgress(date, goalValues, null);
            return new FlowerProgress(dailyProgress);
        }

        /// <summary>
        /// Scales so the longer side is at most maxSize, keeping aspect ratio. Smaller images are
        /// copied at ratio 1. Square images take the portrait branch. For example, 2000x1000 with
        /// maxSize 500 gives 500x250.
        /// </summary>
        public static Bitmap getResizedBitmap(Bitmap bm, int maxSize)
        {
            int width = bm.Width;
            int height = bm.Height;

            float scaleRatio = 1;
            if (width > height)
            {
                //landscape
                if (width > maxSize)
                {
                    scaleRatio = (float)maxSize / (float)width;
                }
            }
            else
            {
                //portrait
                if (height > maxSize)
                {
                    scaleRatio = (float)maxSize / (float)height;
                }
            }
            // The false argument turns off filtering, which is faster but gives lower quality when
            // downscaling.
            return Bitmap.CreateScaledBitmap(bm, (int)(width * scaleRatio), (int)(height * scaleRatio), false);
        }

        /// <summary>
        /// Converts a byte array to a string.
        /// </summary>
        /// <returns>This method returns a string in hex format.</returns>
        /// <param name="ba">The byte array to convert to a string.</param>
        public static string ByteArrayToString(byte[] ba)
        {
            if (ba != null)
            {
                // Two lowercase hex characters per byte. For example, {0x0A, 0xFF} becomes "0aff".
                // A null array returns null, and an empty array returns "".
                StringBuilder hex = new StringBuilder(ba.Length * 2);
                foreach (byte b in ba)
                    hex.AppendFormat("{0:x2}", b);
                return hex.ToString();
            }
            return null;
        }

        public static string ResourceString(int resourceId)
        {
            string resourceString = string.Empty;
            try
            {
                // An unknown id gives an empty string instead of throwing.
                resourceString = Android.App.Application.Context.ApplicationContext.Resources.GetString(resourceId);
            }
            catch { }
            return resourceString;
        }

        public static AlertDialog BuildAlertDialog(Activity activity, string title, string message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(activity);
            builder.SetTitle(title);
            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            builder.SetMessage(message);
            builder.SetPositiveButton("OK", (sender,ea) =>{});
            // Any AndHUD overlay is dismissed first so the dialog is not shown behind the spinner.
            AndHUD.Shared.Dismiss(null);
            return builder.Show();
        }

        public static bool isExit = false;

        /// <summary>
        /// A null string gives the current time. An unparsable string gives today at midnight.
        /// </summary>
        public static DateTime ParseDateTimeForSync(string stringDate)
        {
            var date = DateTime.Now;
            if (stringDate != null)
            {
                try
                {
                    date = DateTime.Parse(stringDate);
                }
                catch (Exception)
                {
                    date = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                }
            }
            return date;
        }

        public static void SaveAutoWeightScaleToServer()
        {
            var start = MeasurementsHelper.GetStartTime(DateTime.Now);
            var end = MeasurementsHelper.GetEndTime(DateTime.Now);
            // With several scales, the last one listed is used. With none, the device code passed
            // on is null.
            var scale = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);

            List<Measurement> weightList = new List<Measurement>();
            // Nothing is queued without a stored weight. An empty list is still sent to the
            // server.
            if (GlobalBundle.localUser.WeightMetric.HasValue)
            {
                // The reading is stored locally with subtype Scale, while the measurement sent to
                // the server is built separately, also with subtype Scale.
                MeasurementsHelper.InsertWeightWithSubtype(Convert.ToDecimal(GlobalBundle.localUser.WeightMetric), start, end, 0, scale?.DeviceCode, DBEnums.MeasureSubtype.Scale);
                DbMeasurement weightMeasurement = MeasurementsHelper.CreateWeightMeasurement(
                            (float)GlobalBundle.localUser.WeightMetric.Value,
                            DateTime.Now,
                            DateTime.Now,
                            DBEnums.MeasureSubtype.Scale);
                var serviceWeightMeasurement = Converter.ToServiceContract(weightMeasurement);
                serviceWeightMeasurement.UserId = GlobalBundle.session.UserId;
                weightList.Add(serviceWeightMeasurement);            
            }

            if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, weightList))
            {

            }
        }

        public static bool IsHasBand()
        {
            // These device checks need a completed login, because loginReturn and its devices are
            // read without null checks.
            var devices = GlobalBundle.loginReturn.User.Devices;
            return devices.Any(device => device.DeviceTypeId == (int)DBEnums.DeviceType.Band);
        }

        public static bool IsHasScale()
        {
            var devices = GlobalBundle.loginReturn.User.Devices;
            return devices.Any(device => device.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
        }

        public static float ConvertDpToPixels(int dpValue, Context context)
        {
            // The product is truncated to a whole pixel before it is returned as a float. For
            // example, 10 dp at density 1.5 gives 15, and 3 dp at 1.5 gives 4.
            return (float)(int)(dpValue * context.Resources.DisplayMetrics.Density);
        }
    }
}
