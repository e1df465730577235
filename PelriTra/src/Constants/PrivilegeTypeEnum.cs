/*
 * Shared constants for the client's HTTP layer and permission checks: custom header names, method
 * strings, numeric privilege codes, and two small UI choices for selection mode and schedule view.
 * Every privilege carries an explicit number, so declaration order has no effect and each name is
 * fixed to its value. Changing a number changes what any stored or exchanged value maps to.
 */
namespace PelriTra.Constants
{
    /// <summary>
    /// Names of custom request headers, kept in one place so every request uses the same spelling.
    /// </summary>
    public static class HttpHeaders
    {
        public const string XAccessToken = "X-AccessToken";
        public const string XMobileID = "X-MobileId";
        public const string XMobileHandShake = "X-MobileHandShake";
        public const string XDisplaySetting = "X-DisplaySetting";
        public const string XMobileRedirect = "X-Mobile-Redirect";
        public const string XAdvanceScheduling = "X-AdvanceScheduling";
    }

    /// <summary>
    /// Method names as plain strings, for calls that take the method as text rather than as an
    /// HttpMethod object.
    /// </summary>
    public static class HttpMethods
    {
        public const string POST = "POST";
        public const string GET = "GET";
    }

    /// <summary>
    /// Codes for individual permissions. Three values are negative and sit below the numbered list.
    /// The positive range has gaps: 4, 9, 10, 19, 30, 43, 100, 112 to 119 and 161 are unused. Such
    /// a number still casts to this enum without error but matches no name.
    /// </summary>
    public enum PrivilegeTypeEnum
    {
        EnforceJobCodes = -3,
        EnableMobilePunch = -2,
        JobTrackingByProject = -1,
        ViewEmployees = 1,
        AddEmployees = 2,
        EditEmployees = 3,
        ViewClockingPermissions = 5,
        EditClockingPermissions = 6,
        ViewBiometricData = 7,
        EditBiometricData = 8,
        ViewEmployeeJobs = 11,
        AddEmployeeJobs = 12,
        EditEmployeeJobs = 13,
        DeleteEmployeeJobs = 14,
        ViewAccessLevels = 15,
        EditAccessLevels = 16,
        ViewEmployeeMessage = 17,
        EditEmployeeMessage = 18,
        ViewTimeCard = 20,
        LockUnlockTimecard = 21,
        ViewSchedules = 22,
        AddSchedules = 23,
        EditSchedules = 24,
        DeleteSchedules = 25,
        ViewAbsences = 26,
        AddAbsences = 27,
        EditAbsences = 28,
        DeleteAbsences = 29,
        AddTimeRecords = 31,
        EditTimeRecords = 32,
        DeleteTimeRecords = 33,
        EditOutOfShift = 34,
        ViewPaidTimeOff = 35,
        EditPaidTimeOff = 36,
        RoundOff = 37,
        ViewJobs = 38,
        AddJobs = 39,
        EditJobs = 40,
        DeleteJobs = 41,
        ViewWhosIn = 42,
        ViewSalaryRules = 44,
        AddSalaryRules = 45,
        EditSalaryRules = 46,
        DeleteSalaryRules = 47,
        ViewShifts = 48,
        AddShifts = 49,
        EditShifts = 50,
        DeleteShifts = 51,
        ViewDepartments = 52,
        AddDepartments = 53,
        EditDepartments = 54,
        DeleteDepartments = 55,
        ViewAbsenceTypes = 56,
        AddAbsenceTypes = 57,
        EditAbsenceTypes = 58,
        DeleteAbsenceTypes = 59,
        ViewCustomFields = 60,
        AddCustomFields = 61,
        EditCustomFields = 62,
        DeleteCustomFields = 63,
        ViewEmployeePositions = 64,
        AddEmployeePositions = 65,
        EditEmployeePositions = 66,
        DeleteEmployeePositions = 67,
        ViewContractors = 68,
        AddContractors = 69,
        EditContractors = 70,
        DeleteContractors = 71,
        ViewCompanyLocations = 72,
        AddCompanyLocations = 73,
        EditCompanyLocations = 74,
        DeleteCompanyLocations = 75,
        ViewCompanySettings = 76,
        EditCompanySettings = 77,
        ViewPrivilegesGroup = 78,
        AddPrivilegesGroup = 79,
        EditPrivilegesGroup = 80,
        DeletePrivilegesGroup = 81,
        ViewDevice = 82,
        AddDevice = 83,
        EditDevice = 84,
        DeleteDevice = 85,
        ViewDeviceLocation = 86,
        AddDeviceLocation = 87,
        EditDeviceLocation = 88,
        DeleteDeviceLocation = 89,
        EmployeeProfile = 90,
        AbsenceRequests = 91,
        ApproveAbsenceRequests = 92,
        Export = 93,
        ViewAdministrators = 94,
        AddAdministrator = 95,
        EditAdministrator = 96,
        DeleteAdministrator = 97,
        AllowUsbUpload = 98,
        DeleteUser = 99,

        ViewClients = 101,
        AddClients = 102,
        EditClients = 103,
        DeleteClients = 104,
        ViewProjects = 105,
        AddProjects = 106,
        EditProjects = 107,
        DeleteProjects = 108,
        ManageTimeSheet = 109,
        TimeSheetPaySetting = 110,
        ApproveTimecard = 111,


        ViewAccessDevice = 120,
        AddAccessDevice = 121,
        EditAccessDevice = 122,
        DeleteAccessDevice = 123,
        ViewTimeRanges = 124,
        AddTimeRanges = 125,
        EditTimeRanges = 126,
        DeleteTimeRanges = 127,
        ViewAccessSchedules = 128,
        AddAccessSchedules = 129,
        EditAccessSchedules = 130,
        DeleteAccessSchedules = 131,
        ViewHolidays = 132,
        EditHolidays = 133,
        ViewAccessDashboard = 134,
        ViewOpenDoorPermissions = 135,
        EditOpenDoorPermissions = 136,
        ViewGeoPunches = 137,
        SetClockingByMobile = 138,
        SetAccessByMobile = 139,
        ViewConstructionTimeCard = 140,
        ViewTriggersAndActions = 141,
        AddTriggersAndActions = 142,
        EditTriggersAndActions = 143,
        DeleteTriggersAndActions = 144,
        ViewQuestion = 145,
        AddQuestion = 146,
        EditQuestion = 147,
        DeleteQuestion = 148,
        /// <summary>
        /// The AC_ values are listed out of numeric order (153 follows 159, and 157 follows 158).
        /// Because each has an explicit value, the order has no effect, and every number from 149
        /// through 160 is used.
        /// </summary>
        AC_Tier1 = 149,
        AC_Tier2 = 150,
        AC_Tier3 = 151,
        AC_AccessGroups = 152,
        AC_TriggerAndActions = 154,
        AC_AutomaticDoorSchedule = 155,
        AC_OpenDoorsRemotely = 156,
        AC_LockdownDoors = 158,
        AC_RealTimeAlerts = 157,
        AC_RealTimeEvents = 159,
        AC_ChangeSettingsOnMobile = 153,
        AC_MobilePass = 160,
        /// <summary>
        /// 161 is unused, so the bonus-hour codes start at 162.
        /// </summary>
        AddBonusHours = 162,
        EditBonusHours = 163
    }

    /// <summary>
    /// Members are numbered implicitly from 0, so All is the default value of an unset field.
    /// </summary>
    public enum SelectionType
    {
        All,
        None,
        Custom
    }

    /// <summary>
    /// WeeklyView is 0, so it is the default of an unset field of this type.
    /// </summary>
    public enum ScheduleViewTypes
    {
        WeeklyView,
        DailyView
    }
}
