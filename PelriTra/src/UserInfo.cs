/*
 * A user's profile, role, picture bytes and feature switches as plain properties; only IsAdmin is
 * computed.
 */
using System;
namespace PelriTra
{
    [Preserve(AllMembers = true)]
    public class UserInfo
    {
        public String UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public String CompanyID { get; set; }
        public String EmployeeID { get; set; }
        public byte[] UserPicture { get; set; }
        public String UserRole { get; set; }
        public String Pin { get; set; }
        public bool RequiredNoteSettings { get; set; }
        /// <summary>
        /// Exact, case-sensitive match against three role names; a null role, any other role or a
        /// differently cased one gives false.
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                return this.UserRole == "Admin" || this.UserRole == "SuperAdmin" || this.UserRole == "CompanyAdmin";
            }
        }
        public bool HasTravelTimeJobs { get; set; }
        public bool IsTimeSheetUser {get; set;}
        public bool TimeSheetAllowPostEntries { get; set; }
        public bool CanUseMobileTime { get; set; }
        public bool PunchRequiereUserPicture { get; set; }
    }
}
