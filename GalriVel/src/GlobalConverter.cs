/*
 * Turns raw values into display text and sleep-chart positions. ConvertMessageType maps integer
 * codes to labels and falls back to the string NotificationTitle returns. The two sleep-chart
 * methods share the breakpoints 10, 20, 40, 80 and 160: one picks how many axis levels are needed,
 * and the other places a value on that axis in units of yOffset.
 */
using System;
namespace GalriVel
{
    public static class GlobalConverter
    {
        public static string FormatDateTimeNotification (DateTime dateTime)
        {
            // Both placeholders read the same argument: the full month name, a two-digit day, a
            // four-digit year and then 12-hour time with AM/PM. The month name and the designator
            // follow the current culture.
            return String.Format ("{0:MMMM dd, yyyy} at {0:hh:mm tt}", dateTime);
        }

        public static string NotificationTitle()
        {
            // This is the same text as the fallback in ConvertMessageType, so changing one alone
            // makes the two diverge.
            return "Revive notification";
        }

        #region Global convert function

        /// <summary>
        /// parse message notification type to text
        /// </summary>
        public static string ConvertMessageType (int messageType)
        {
            // Codes 1–33 and -1 each return a fixed label directly. Zero, other negatives and
            // anything above 33 leave the switch and get the generic fallback.
            switch (messageType) {
                    #region Admin messages

                case 1:
                    {
                        return "System Administrator Message";
                    }
                case 2:
                    {
                        return "Admin Alert";
                    }
                case 3:
                    {
                        return "Admin Info";
                    }
                case 4:
                    {
                        return "Device Alert";
                    }
                case 5:
                    {
                        return "Device Info";
                    }
                case 6:
                    {
                        return "User Ignored";
                    }

                    #endregion

                    #region Individual Programs messages

                case 7:
                    {
                        return "uGoal Tracking Started";
                    }
                case 8:
                    {
                        return "pGoal Tracking Started";
                    }

                    #endregion

                    #region Population messages

                case 9:
                    {
                        return "Became Member Of Population";
                    }

                    #endregion

                    #region Group/Team messages

                case 10:
                    {
                        return "Friend Request Sent";
                    }
                case 11:
                    {
                        return "Friend Request Received";
                    }
                case 12:
                    {
                        return "Became Friends";
                    }
                case 13:
                    {
                        return "Created Population";
                    }
                case 14:
                    {
                        return "Deleted Population";
                    }
                case 15:
                    {
                        return "Invited To Population";
                    }
                case 16:
                    {
                        return "Join Population RequestSent";
                    }
                case 17:
                    {
                        return "Join Population Request Received";
                    }
                case 18:
                    {
                        return "User Unignored";
                    }
                case 19:
                    {
                        return "Became Admin Of Population";
                    }
                case 20:
                    {
                        return "Admin Status Revoked";
                    }
                case 21:
                    {
                        return "Admin Invite Received";
                    }
                case 22:
                    {
                        return "Admin Invite Sent";
                    }
                case 23:
                    {
                        return "Toggled Receive Message Notifications Flag";
                    }
                case 24:
                    {
                        return "uGoal Tracking Ended";
                    }
                case 25:
                    {
                        return "pGoal Tracking Ended";
                    }
                case 26:
                    {
                        return "Population Has New Member";
                    }
                case 27:
                    {
                        return "Message Posted";

                    }
                case 28:
                    {
                        return "Sent Invitation To Join Population";
                    }
                case 29:
                    {
                        return "Owner InviteSent";
                    }
                case 30:
                    {
                        return "Owner Invite Received";
                    }
                case 31:
                    {
                        return "No Longer Owner Of Group";
                    }
                case 32:
                    {
                        return "Became Population Owner";
                    }

                case 33:
                    {
                        return "Coaching Message";
                    }

                case -1:
                    {
                        return "Syn And Save Notification";
                    }
                    #endregion
            }

            return "Revive notification";
        }
        #endregion

        #region Ham cho chart sleep

        /// <summary>
        /// With maxValue 100, the 80 branch applies and the result is 5.
        /// </summary>
        public static int GetNumberOfLevelSleepChart(int maxValue)
        {
            // The starting 6 is kept when no branch matches, so a negative maxValue also yields 6.
            int numberoflevel = 6;
            if (maxValue >= 160) {// 2:40
                numberoflevel = 6;
            } else if (maxValue >= 80) {// 1:20
                numberoflevel = 5;
            } else if (maxValue >= 40) {//40p
                numberoflevel = 4;
            } else if (maxValue >= 20) {
                numberoflevel = 3;
            }else if (maxValue >= 10) {
                numberoflevel = 2;
            }else if (maxValue >= 0) {
                numberoflevel = 1;
            }
            // Values 0–9 reach 1 and are raised to 2 here, so the result always lies between 2 and
            // 6.
            return Math.Max(numberoflevel, 2);
        }

        /// <summary>
        /// Piecewise-linear mapping: the bands 0–10, 10–20, 20–40, 40–80 and 80–160 each span one
        /// yOffset. The top band spans 160–255, reaching 6 × yOffset at 255, and larger values are
        /// not clamped.
        /// </summary>
        public static float GetYSleepChartAndroid(float value2, float maxYLine, float yOffset)
        {
            float value = 0f;
            // iSub cancels maxYLine: each base (maxYLine − k + iSub) reduces to 6 − k for a whole
            // maxYLine. For example, value2 60 with yOffset 50 gives 20 × 50 / 40 + 3 × 50 = 175.
            int iSub = 6 - (int)maxYLine;
            if (value2 >= 160) {
                value = (value2 - 160) * yOffset / (320 - 160 - 65) + (maxYLine - 1 + iSub) * yOffset;
            } else if (value2 >= 80) {
                value = (value2 - 80) * yOffset / (160 - 80) + (maxYLine - 2 + iSub) * yOffset;
            } else if (value2 >= 40) {
                value = (value2 - 40) * yOffset / (80 - 40) + (maxYLine - 3 + iSub) * yOffset;
            } else if (value2 >= 20) {
                value = (value2 - 20) * yOffset / (40 - 20) + (maxYLine - 4 + iSub) * yOffset;
            } else if (value2 >= 10) {
                value = (value2 - 10) * yOffset / (20 - 10) + (maxYLine - 5 + iSub) * yOffset;
            }
            else if (value2 >= 0) {
                // Adjacent bands meet at their edges: 10 maps to one yOffset from either side.
                value = (value2) * yOffset / (10) ;
            }
            else if (value2 == -1) {
                value = 0;
            }           

            return value;
        }
        #endregion
    }
}
