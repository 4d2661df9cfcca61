/*
 * SQLite row for the app's user account, keyed by Id, holding credentials, license State and
 * Expiration, and preference flags; IsLoggedIn carries an index, and StateValue pins two
 * LicenseState numbers for comparing against State.
 */
using System;
using SQLite;

namespace SELRITRO.Droid.DAL
{
    public class User
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int State { get; set; }
        public DateTime Expiration { get; set; }
        public bool ReceiveNewsletter { get; set; }
        [Indexed]
        public bool IsLoggedIn { get; set; }
        public DateTime LastUpdated { get; set; }
        public bool IsSchool { get; set; }
        public bool StudentBookmarks { get; set; }

        /// <summary>
        /// Values of State (a stored LicenseState) that count as having no subscription.
        /// </summary>
        public enum StateValue
        {
            /// <summary>
            /// Each member takes the integer of its LicenseState, so the comparison holds only
            /// while both enums agree.
            /// </summary>
            Unsubscribed = (int)SELRITRO.Core.Models.LicenseState.TrialExpired,
            Expired = (int)SELRITRO.Core.Models.LicenseState.ActiveExpired
        }
    }
}
