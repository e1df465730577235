/*
 * Groups the string paths for the employee web API, plus one help page address; every entry but
 * MobileHelp shares the /api/employee/ prefix, so a change to that route prefix means editing each
 * path here.
 */
namespace PelriTra.Constants
{
    /// <summary>
    /// Paths relative to the server base URL, except MobileHelp, which is absolute.
    /// </summary>
    public static class URLs
    {
        /// <summary>
        /// Being const, these values are copied into any referencing assembly at compile time, so
        /// changing one needs those assemblies rebuilt before they see it.
        /// </summary>
        public const string DateTimeURL = "/api/employee/timeserver";
        public const string TimeCardURL = "/api/employee/timecard";
        public const string TimeCardEditURL = "/api/employee/timecardedit";
        public const string DetailedTimeCardURL = "/api/employee/detailedtimecard";
        /// <summary>
        /// The constant names do not always match their path segments (this one ends in clocking),
        /// so search by path when tracing a server route.
        /// </summary>
        public const string ClockInInfoURL = "/api/employee/clocking";
        public const string ClockInInfoTravelTimeURL = "/api/employee/traveltime";
        public const string LogInURL = "/api/employee/login";
        public const string AddTimeURL = "/api/employee/addtime";
        public const string FilterProviderURL = "/api/employee/filterprovider";
        public const string TrackingURL = "/api/employee/tracking";
        public const string ScheduleURL = "/api/employee/ecschedule";
        public const string PtoURL = "/api/employee/ecpto";
        public const string PtoHistoryURL = "/api/employee/ecptohistory";
        public const string JobCodeProviderURL = "/api/employee/jobprovider";
        public const string ProjectsProviderURL = "/api/employee/projectprovider";
        public const string EmployeeURL = "/api/employee/ecemployee";
        public const string EmployeeInURL = "/api/employee/ecwhoisin";
        public const string AbsenceRequestsApproveURL = "/api/employee/ecabsencerequestsapprove";
        public const string ImageProfileURL = "/api/employee/ecimageprofile";
        public const string GeoPunchURL = "/api/employee/ecgeopunch";
        public const string TimeSheetURL = "/api/employee/ectimesheet";
        public const string NomencProviderURL = "/api/employee/ecnomencprovider";
        public const string TimeSheetTotalURL = "/api/employee/ectimesheettotal";
        public const string TimeSheetApprovalURL = "/api/employee/ectimesheetapproval";
        /// <summary>
        /// Unlike its neighbours, this name lacks the URL suffix, so a search for that suffix
        /// misses it.
        /// </summary>
        public const string SSOToECScheduling = "/api/employee/SSOToECScheduling";
        /// <summary>
        /// Prepending a base address to this already absolute value would produce a broken address.
        /// </summary>
        public const string MobileHelp = "https://selmevik.com/mobile-help.html";
		/// <summary>
		/// This is a mutable static field, not a const, so it can be reassigned at run time.
		/// </summary>
		public static string EmployeeTimeSheetURL = "/api/employee/ectimesheetuserlist";
    }
}
