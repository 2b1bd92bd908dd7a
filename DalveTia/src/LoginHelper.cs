/*
 * Reports whether a login session is held: ValidLoginExists returns false only when the global
 * session is null, and true otherwise.
 */
using Android.App;
using Android.Content;
using Android.Net;
using GalriVel;

namespace DalveTia
{
    public static class LoginHelper
    {
		public static bool isForceLogOut = false;
        public static bool ValidLoginExists()
        {
            if (GlobalBundle.session==null)
            {
                return false;
            }
            if (GlobalBundle.session.SessionId!=null)
            {
                return true;
            }

			return true;
            
        }
    }
}
