/*
 * Table row for a user account and profile: login fields, names, body measurements, unit choice,
 * location and dates.
 */
using System;
using SQLite;

namespace DalveTia
{
    public class DBUser
    {
        public DBUser()
        {
            
        }
		[PrimaryKey, AutoIncrement]
        public int UserId { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string ProfileName { get; set; }

        public int Gender { get; set; }

        public decimal Height { get; set; }

        public decimal Weight { get; set; }

        public int Age { get; set; }

        public int MeasurementUnit { get; set; }

        public bool IsPublic { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        /// <summary>
        /// Registration and birth dates are DateTime columns here, unlike the string dates in the
        /// goal display and population rows.
        /// </summary>
        public DateTime RegistrationDate { get; set; }

        public DateTime BirthDate { get; set; }

        public string About { get; set; }

        public string ProfilePicture { get; set; }
    }
}
