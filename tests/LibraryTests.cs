/*
 * Tests for the timecard and time-sheet rules, the shared helpers, the web client and the
 * project/job cache. Each test that talks to the network starts a FakeService and points the
 * static Utilities.ServerIPAddress at it. The library then sends its requests there, and the test
 * reads the recorded "method path body" lines back. Because the address, the token, the
 * permissions and the error flags are static, each test sets what it needs before it calls the
 * library and resets callbacks that it installs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PelriTra;
using PelriTra.Constants;
using PelriTra.DataProviders;
using Selmevik.WebClient;
using Xunit;
using Status = PelriTra.ENTimecardStatus;
using Process = PelriTra.ENTimecardApprovalProcess;

namespace Tests
{
    /// <summary>
    /// Controllers are built with hand-made view models, so the button and status rules run without
    /// loading anything from a server, except where a status change is posted.
    /// </summary>
    public class ControllerRulesTests
    {
        /// <summary>
        /// The initializer puts the timecard straight into the controller, so the rules read the
        /// status, the approval process and the edit permission given here.
        /// </summary>
        static TimecardController Timecard(ENUserRole role, Status status, Process process, bool canEdit) =>
            new TimecardController(role, 0, "7")
            {
                timecard = new TimecardByShisftsVM { Status = (int)status, TimecardApprovalProcess = (int)process, EmployeeCanEditTimecard = canEdit }
            };

        /// <summary>
        /// Reading the rows in pairs shows what each button needs. The employee's review button
        /// needs edit permission, and an admin never sees it. Employee approve needs the
        /// Manager_Employee process. Employee undo shows after the employee's own disapproval but
        /// not after the manager's approval. Admin approve shows only under the Manager process.
        /// Admin undo needs a status other than Pending.
        /// </summary>
        [Theory]
        [InlineData(ENUserRole.Employee, Status.Pending, Process.Manager, true, TimecardController.ButtonType.btnReviewEmployee, true)]
        [InlineData(ENUserRole.Employee, Status.Pending, Process.Manager, false, TimecardController.ButtonType.btnReviewEmployee, false)]
        [InlineData(ENUserRole.Admin, Status.Pending, Process.Manager, true, TimecardController.ButtonType.btnReviewEmployee, false)]
        [InlineData(ENUserRole.Employee, Status.Reviewed, Process.Manager_Employee, false, TimecardController.ButtonType.btnApproveEmployee, true)]
        [InlineData(ENUserRole.Employee, Status.Reviewed, Process.Manager, false, TimecardController.ButtonType.btnApproveEmployee, false)]
        [InlineData(ENUserRole.Employee, Status.DisapprovedByEmployee, Process.Manager, false, TimecardController.ButtonType.btnUndoEmployee, true)]
        [InlineData(ENUserRole.Employee, Status.ApprovedByManager, Process.Manager, true, TimecardController.ButtonType.btnUndoEmployee, false)]
        [InlineData(ENUserRole.Admin, Status.Pending, Process.Manager, false, TimecardController.ButtonType.btnApproveAdmin, true)]
        [InlineData(ENUserRole.Admin, Status.Pending, Process.Manager_Employee, false, TimecardController.ButtonType.btnApproveAdmin, false)]
        [InlineData(ENUserRole.Admin, Status.Reviewed, Process.Manager, true, TimecardController.ButtonType.btnDisapproveAdmin, true)]
        [InlineData(ENUserRole.Admin, Status.DisapprovedByManager, Process.Manager, true, TimecardController.ButtonType.btnUndoAdmin, true)]
        [InlineData(ENUserRole.Admin, Status.Pending, Process.Manager, true, TimecardController.ButtonType.btnUndoAdmin, false)]
        public void TimecardButtonsFollowRoleStatusProcessAndPermission(ENUserRole role, Status status, Process process, bool canEdit, TimecardController.ButtonType button, bool shown)
        {
            // Each row builds a fresh controller, so no state carries over between cases.
            var controller = Timecard(role, status, process, canEdit);
            Assert.Equal(shown, controller.ShowButtonFor(button));
            // The shared evaluator is cleared by each rule, so asking again gives the same answer.
            Assert.Equal(shown, controller.ShowButtonFor(button));
        }

        /// <summary>
        /// These rows differ from the timecard rules in places. A reviewed sheet under
        /// Manager_Employee gives no employee approve button. The admin's review button depends on
        /// ManagerCanEditTimeSheet rather than on the employee's permission.
        /// </summary>
        [Theory]
        [InlineData(ENUserRole.Employee, Status.Pending, Process.Manager, true, TimeSheetController.ButtonType.btnReviewEmployee, true)]
        [InlineData(ENUserRole.Employee, Status.Reviewed, Process.Manager_Employee, false, TimeSheetController.ButtonType.btnApproveEmployee, false)]
        [InlineData(ENUserRole.Employee, Status.DisapprovedByManager, Process.Manager, false, TimeSheetController.ButtonType.btnUndoEmployee, true)]
        [InlineData(ENUserRole.Admin, Status.Pending, Process.Manager, true, TimeSheetController.ButtonType.btnReviewAdmin, true)]
        [InlineData(ENUserRole.Admin, Status.Pending, Process.Manager, false, TimeSheetController.ButtonType.btnReviewAdmin, false)]
        [InlineData(ENUserRole.Admin, Status.ApprovedByEmployee, Process.Manager, false, TimeSheetController.ButtonType.btnApproveAdmin, true)]
        [InlineData(ENUserRole.Admin, Status.ApprovedByEmployee, Process.Manager_Employee, false, TimeSheetController.ButtonType.btnUndoAdmin, false)]
        public void TimeSheetButtonsFollowRoleStatusAndProcess(ENUserRole role, Status status, Process process, bool managerCanEdit, TimeSheetController.ButtonType button, bool shown)
        {
            // The sheet goes straight into the field, as the timecard does above.
            var controller = new TimeSheetController(role, 0, "7")
            {
                _timeSheetContainer = new TimeSheetVM { Status = (int)status, TimecardApprovalProcess = (int)process, ManagerCanEditTimeSheet = managerCanEdit }
            };
            Assert.Equal(shown, controller.ShowButtonFor(button));
        }

        [Fact]
        public void OptionsNeedATimecardAValidPeriodAndAnApprovalProcess()
        {
            // With no timecard set, options stay hidden whatever the other arguments are.
            Assert.False(new TimecardController(ENUserRole.Employee, 0, null).CanShowOptions());
            Assert.True(Timecard(ENUserRole.Employee, Status.Pending, Process.Manager, true).CanShowOptions());
            // The same timecard with Process.None hides the options, so an approval process is
            // required.
            Assert.False(Timecard(ENUserRole.Employee, Status.Pending, Process.None, true).CanShowOptions());
            var older = Timecard(ENUserRole.Employee, Status.Pending, Process.Manager, true);
            // Moving the period from 0 to -2 hides the options on an otherwise valid timecard.
            older._period = -2;
            Assert.False(older.CanShowOptions());
        }

        [Fact]
        public void RuleEvaluatorIsTrueOnlyWithoutAFalseConditionAndStartsOverAfterEachEvaluation()
        {
            // The evaluator starts with no conditions, and with none it evaluates to true.
            var rules = new RuleEvaluator();
            Assert.True(rules.Evalue());
            // A single false condition among true ones makes the result false.
            Assert.False(rules.And(true).And(false).Evalue());
            // True again here, because the false condition from the last evaluation was dropped
            // when that evaluation ran.
            Assert.True(rules.And(true).Evalue());
        }

        /// <summary>
        /// Each row gives the status that an undo posts. Take the first row: an employee with edit
        /// permission undoing ApprovedByManager sends Reviewed. The same employee without
        /// permission undoing DisapprovedByEmployee sends Reviewed instead of Pending, so the
        /// permission changes the target.
        /// </summary>
        [Theory]
        [InlineData(ENUserRole.Employee, Status.ApprovedByManager, true, Status.Reviewed)]
        [InlineData(ENUserRole.Employee, Status.DisapprovedByEmployee, true, Status.Pending)]
        [InlineData(ENUserRole.Admin, Status.ApprovedByEmployee, true, Status.Reviewed)]
        [InlineData(ENUserRole.Admin, Status.ApprovedByManager, false, Status.Pending)]
        [InlineData(ENUserRole.Employee, Status.DisapprovedByEmployee, false, Status.Reviewed)]
        [InlineData(ENUserRole.Admin, Status.DisapprovedByEmployee, false, Status.Pending)]
        public async Task TimecardUndoSendsTheStatusTheRulesGive(ENUserRole role, Status status, bool canEdit, Status sent)
        {
            // A new listener per case gets a free port and an empty request list.
            using var service = new FakeService();
            Utilities.ServerIPAddress = service.Url;
            var controller = Timecard(role, status, Process.Manager_Employee, canEdit);
            // The first argument is not used to choose the status here. The test expects the
            // status that the rules give for the role, the current status and the permission.
            await controller.ChangeTimecardStatus(-1, "undo");
            // Single fails if the change sent more or fewer than one request. The trailing comma
            // keeps a status such as 1 from matching a longer number such as 10.
            Assert.Contains("\"status\":" + (int)sent + ",", service.Requests.Single());
        }

        [Theory]
        [InlineData(ENUserRole.Employee, Status.Reviewed, Status.ApprovedByEmployee)]
        [InlineData(ENUserRole.Employee, Status.None, Status.Pending)]
        [InlineData(ENUserRole.Admin, Status.None, Status.ApprovedByEmployee)]
        public async Task TimeSheetStatusChangeSendsTheStatusTheRulesGive(ENUserRole role, Status asked, Status sent)
        {
            using var service = new FakeService();
            Utilities.ServerIPAddress = service.Url;
            // The sheet starts DisapprovedByManager under the Manager process, and only the role
            // and the asked status vary.
            var controller = new TimeSheetController(role, 0, "7")
            {
                _timeSheetContainer = new TimeSheetVM { Status = (int)Status.DisapprovedByManager, TimecardApprovalProcess = (int)Process.Manager }
            };
            // An employee asking for Reviewed gets ApprovedByEmployee sent. Asking for None sends
            // Pending for an employee but ApprovedByEmployee for an admin.
            Assert.True(await controller.ChangeTimecardStatus((int)asked, "note"));
            Assert.Contains("\"status\":" + (int)sent + ",", service.Requests.Single());
        }
    }

    /// <summary>
    /// Tests for the static helpers in Utilities and Converters.
    /// </summary>
    public class UtilitiesTests
    {
        [Fact]
        public void CalculateWeeksGoesFromSundayToSaturdayMovedByWholeWeeks()
        {
            // The date is a Wednesday with a time of day, which shows that the time survives the
            // week arithmetic.
            var wednesday = new DateTime(2026, 12, 16, 9, 30, 0);
            DateTime end;
            // Offset 0 goes back three days to the Sunday and gives the Saturday three days later
            // as the end. Offset -1 moves the start a further seven days back. A date that is
            // already Sunday with offset 1 gives the next Sunday.
            Assert.Equal(new DateTime(2026, 12, 13, 9, 30, 0), Utilities.CalculateWeeks(0, wednesday, out end));
            Assert.Equal(new DateTime(2026, 12, 19, 9, 30, 0), end);
            Assert.Equal(new DateTime(2026, 12, 6, 9, 30, 0), Utilities.CalculateWeeks(-1, wednesday, out end));
            Assert.Equal(new DateTime(2026, 12, 20), Utilities.CalculateWeeks(1, new DateTime(2026, 12, 13), out end));
        }

        [Fact]
        public void DateRangesBecomeEachDayOrTheStartDayAlone()
        {
            // The first range covers three calendar days, and each day comes back at midnight. The
            // second ends before it starts, and only its start comes back, with its time kept. The
            // results are millisecond counts, converted back for the comparison.
            var dates = Utilities.ConvertDateRangesToDates(new List<TimeRange>
            {
                new TimeRange { StartDate = new DateTime(2026, 3, 30, 8, 0, 0), EndDate = new DateTime(2026, 4, 1, 17, 0, 0) },
                new TimeRange { StartDate = new DateTime(2026, 5, 4, 8, 0, 0), EndDate = new DateTime(2026, 5, 1) },
            }).Select(d => d.FromMls1970()).ToList();
            Assert.Equal(new[] { new DateTime(2026, 3, 30), new DateTime(2026, 3, 31), new DateTime(2026, 4, 1), new DateTime(2026, 5, 4, 8, 0, 0) }, dates);
        }

        [Fact]
        public void FilterGroupsListOnlyTheSelectedCodesNumberedPerGroup()
        {
            // Builds filters from codes only. The descriptions are filler and do not appear in the
            // query.
            List<Filter> Codes(params string[] codes) => codes.Select(c => new Filter { Code = c, Description = "d" + c }).ToList();
            // Jobs selects B and D, which become indexes 0 and 1, so the numbering counts selected
            // codes only and restarts for each group. Departments has no selection array and adds
            // nothing.
            string query = Utilities.FormatFilterGroups(new List<FilterGroup>
            {
                new FilterGroup("Jobs", Codes("A", "B", "C", "D"), new[] { false, true, false, true }),
                new FilterGroup("Departments", Codes("X")),
                new FilterGroup("Positions", Codes("P"), new[] { true }),
            });
            Assert.Equal("Jobs[0]=B&Jobs[1]=D&Positions[0]=P", query);
            // A group with nothing selected yields an empty string, not a stray separator.
            Assert.Equal(string.Empty, Utilities.FormatFilterGroups(new List<FilterGroup> { new FilterGroup("Jobs", Codes("A")) }));
        }

        [Fact]
        public void PermissionsAreTheCodesOfTheSignedInUser()
        {
            // Permissions are codes separated by colons. The array overload below is true when
            // every listed privilege is granted; one privilege that is not granted makes it false.
            Utilities.Permissions = "20:-1:42";
            Assert.True(Utilities.HasPermition(PrivilegeTypeEnum.JobTrackingByProject));
            Assert.False(Utilities.HasPermition(PrivilegeTypeEnum.ViewEmployees));
            Assert.True(Utilities.HasPermition(new[] { PrivilegeTypeEnum.ViewTimeCard, PrivilegeTypeEnum.ViewWhosIn }));
            Assert.False(Utilities.HasPermition(new[] { PrivilegeTypeEnum.ViewTimeCard, PrivilegeTypeEnum.ViewEmployees }));
            Utilities.Permissions = null;
            // With no permissions set, every check is false.
            Assert.False(Utilities.HasPermition(PrivilegeTypeEnum.ViewTimeCard));
        }

        [Theory]
        [InlineData("user_not_exist", ENLoginError.user_not_exist)]
        [InlineData("invalid_credentials", ENLoginError.invalid_credentials)]
        [InlineData("user_inactive", ENLoginError.user_inactive)]
        [InlineData("invalid_imei", ENLoginError.invalid_imei)]
        [InlineData("something_else", ENLoginError.unauthorized)]
        [InlineData(null, ENLoginError.unauthorized)]
        public void LoginErrorCodesMapToTheirType(string code, ENLoginError type)
        {
            // Any code outside the four known ones, null included, maps to unauthorized.
            Assert.Equal(type, Utilities.GetLoginErrorType(code));
        }

        [Fact]
        public void ConvertersFormatHoursAndKeepTheWallClockThroughMls1970()
        {
            // Hours are not padded and minutes are padded to two digits. Decimal hours keep totals
            // above 24 and keep the sign. TimeSpanToString wraps past a day, so 26 hours shows as
            // 02:00.
            Assert.Equal("8:05", Converters.TimeSpanToStringHours(new TimeSpan(8, 5, 0)));
            Assert.Equal("26:30", 26.5.DecimalHoursToString());
            Assert.Equal("-1:30", (-1.5).DecimalHoursToString());
            Assert.Equal("02:00", Converters.TimeSpanToString(TimeSpan.FromHours(26)));
            var local = new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Local);
            // The local time and the count convert both ways. Passing true to FromMls1970 keeps
            // only the date.
            Assert.Equal(1797238800000L, local.ToMls1970());
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), 1797238800000L.FromMls1970());
            Assert.Equal(new DateTime(2026, 12, 14), Converters.FromMls1970(1797238800000L, true));
            // The date format puts the month first, then the day and the year, under the invariant
            // culture.
            Assert.Equal("12/14/2026", local.ToString(Utilities.GetDateFormat(), System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// These tests use the shared client against fake servers and read the static error state it
    /// leaves.
    /// </summary>
    public class WebClientTests
    {
        /// <summary>
        /// Records every exception the client reports, in arrival order.
        /// </summary>
        class Listener : IExceptionListener
        {
            public readonly List<Exception> Received = new List<Exception>();
            public void ExceptionRecived(Exception exception) => Received.Add(exception);
        }

        [Theory]
        [InlineData(401, ErrorTypes.SessionExpired)]
        [InlineData(403, ErrorTypes.SessionExpired)]
        [InlineData(406, ErrorTypes.PunchOutOfRange)]
        [InlineData(500, ErrorTypes.NetworkError)]
        public async Task AFailedAnswerSetsTheErrorItStandsFor(int status, ErrorTypes error)
        {
            // Every case answers with the same small body, so the message checks below hold for
            // each status.
            using var service = new FakeService { Reply = (req, body) => (status, "{\"Message\":\"no\"}", new string[0]) };
            Utilities.ServerIPAddress = service.Url;
            // The failure still surfaces as HttpRequestException, after the client has set the
            // static flags. Its message carries the response body and the requested path with its
            // query.
            var e = await Assert.ThrowsAsync<HttpRequestException>(() => MelroRia.Client.GetTimeCarTotalsdAsync(0));
            Assert.Equal(error, Utilities.ErrorOcurred);
            // Only 401 and 403 mark the token invalid, and only 406 sets the punch flag.
            Assert.Equal(status == 401 || status == 403, Utilities.InvalidToken);
            Assert.Equal(status == 406, Utilities.PunchOutOfRange);
            Assert.Contains("{\"Message\":\"no\"}", e.Message);
            Assert.Contains("/api/employee/timecard?Desviation=0", e.Message);
        }

        [Fact]
        public async Task ARefusedConnectionIsOfflineMode()
        {
            // FreePort releases the port before it returns, so nothing listens there and the
            // connection is refused.
            Utilities.ServerIPAddress = "http://127.0.0.1:" + FakeService.FreePort();
            await Assert.ThrowsAsync<HttpRequestException>(() => MelroRia.Client.GetServerDateTimeAsync());
            Assert.True(Utilities.OfflineMode);
            Assert.Equal(ErrorTypes.OfflineMode, Utilities.ErrorOcurred);
        }

        [Fact]
        public async Task TheAbsenceRequestListAsksForTheChosenFilters()
        {
            // An empty array answers the list request, so only the outgoing query matters here.
            using var service = new FakeService { Reply = (req, body) => (200, "[]", new string[0]) };
            Utilities.ServerIPAddress = service.Url;
            var filters = new List<FilterGroup> { new FilterGroup("Departments", new List<Filter> { new Filter { Code = "D1" } }, new[] { true }) };
            await MelroRia.Client.GetAbsencesRequestsListAsync(filters, "ana", 1, 20);
            // A recorded request is the method, the path with its query, and the body, joined by
            // spaces. The trailing space proves the filter pair ends the query. The search text
            // comes first, and page and size add nothing to the query.
            Assert.Contains("Name=ana&Departments[0]=D1 ", service.Requests.Single());
        }

        [Fact]
        public async Task ALoginRedirectSignsInAtTheNewServerOnce()
        {
            // Installs a collector for the exceptions that the client reports during the logins
            // below.
            MelroRia.Client.SetExceptionListener(new Listener());
            using var second = new FakeService("127.0.0.2");
            // The successful login returns the token, the permission codes and the
            // advance-scheduling flag in headers, and the checks below expect the client to store
            // each of them.
            second.Reply = (req, body) => (200, "{\"FirstName\":\"Ana\"}", new[] { "X-AccessToken", "t2", "X-DisplaySetting", "20:42", "X-AdvanceScheduling", "True" });
            // A 404 carrying the redirect header sends the login on to the second server.
            using var first = new FakeService { Reply = (req, body) => (404, "", new[] { "X-Mobile-Redirect", second.Url }) };
            string found = null;
            MelroRia.Client.NewServerFound = url => found = url;
            Utilities.ServerIPAddress = first.Url;
            // The login succeeds after one hop, reports the new address through NewServerFound,
            // and stores the token from the second server.
            Assert.True(await MelroRia.Client.PostAutenticateAsync("acme", "ana", "pw", "phone-1"));
            Assert.Equal(second.Url, found);
            Assert.Equal("t2", Utilities.ServerAccessToken);
            Assert.True(Utilities.HasEWFM && Utilities.HasPermition(PrivilegeTypeEnum.ViewWhosIn));
            Assert.Single(second.Requests);

            // A server that sends the login back to one already tried ends it.
            using var loop = new FakeService("127.0.0.3");
            // This server redirects to itself.
            loop.Reply = (req, body) => (404, "", new[] { "X-Mobile-Redirect", loop.Url });
            Utilities.ServerIPAddress = loop.Url;
            // The login gives up and fails instead of looping, with a single request made to this
            // server.
            Assert.False(await MelroRia.Client.PostAutenticateAsync("acme", "ana", "pw", "phone-1"));
            Assert.Single(loop.Requests);
            // The callback is static, so leaving it set would reach later tests.
            MelroRia.Client.NewServerFound = null;
        }
    }

    /// <summary>
    /// Equality depends on EmployeeID and is checked through the operators and through Equals.
    /// </summary>
    public class EmployeeTests
    {
        [Fact]
        public void EmployeesAreEqualByIdAndNeverToNullOrAnotherType()
        {
            // Separate instances with the same ID compare equal. Null on either side of == or !=
            // is handled without an exception.
            Employee ana = new Employee { EmployeeID = "7" }, none = null;
            Assert.True(ana == new Employee { EmployeeID = "7" } && ana.Equals(new Employee { EmployeeID = "7" }));
            Assert.True(ana != none && none != ana && none == null);
            // Equals is false for null and for a string holding the same ID.
            Assert.False(ana.Equals(null) || ana.Equals("7"));
        }
    }

    /// <summary>
    /// The provider is a shared instance, so its cache lives across calls within this test.
    /// </summary>
    public class ProjectJobDataProviderTests
    {
        [Fact]
        public async Task ListsComeFromTheServiceOnceAndThenFromTheCache()
        {
            // Project requests get two projects. Job requests get one job whose code echoes the
            // ProjectId query value, which shows which project each answer came from.
            using var service = new FakeService
            {
                Reply = (req, body) => req.Url.AbsolutePath.EndsWith("projectprovider")
                    ? (200, "[{\"ProjectId\":1,\"Description\":\"Bridge\"},{\"ProjectId\":2,\"Description\":\"Road\"}]", new string[0])
                    : (200, "[{\"Code\":\"J" + req.QueryString["ProjectId"] + "\",\"Description\":\"Job\"}]", new string[0])
            };
            Utilities.ServerIPAddress = service.Url;
            // The cache belongs to the token in use, as the end of the test shows, so a fresh
            // token keeps results from other tests out.
            Utilities.ServerAccessToken = "provider-test";
            var provider = ProjectJobDataProvider.Provider;
            // Seeds the by-user project list, which is what the true flag asks for below.
            provider.SetProjects(new List<ProjectVM> { new ProjectVM { ProjectId = 2, Description = "Road" } }, true);

            // The seeded list comes back with no request made.
            Assert.Equal(new[] { 2 }, (await provider.GetProjects(true)).Select(p => p.ProjectId));
            Assert.Empty(service.Requests);
            // The full list keeps the seeded project first, then adds the one from the server that
            // is not already there. That gives 2 then 1, with no duplicate.
            Assert.Equal(new[] { 2, 1 }, (await provider.GetProjects(false)).Select(p => p.ProjectId));
            Assert.Equal(new[] { 2 }, (await provider.GetProjects(true)).Select(p => p.ProjectId));

            // The second call for project 1 is answered from the cache. Project -1 is a new key
            // and goes to the service.
            Assert.Equal("J1", (await provider.GetJobs(1, false)).Single().Code);
            Assert.Equal("J1", (await provider.GetJobs(1, false)).Single().Code);
            Assert.Equal("J-1", (await provider.GetJobs(-1, false)).Single().Code);
            // Exactly three requests were made, and each one carries its by-user flag as False.
            Assert.Equal(new[] { "projectprovider?ProjectsByUser=False", "jobprovider?ProjectId=1&JobsByUser=False", "jobprovider?ProjectId=-1&JobsByUser=False" },
                service.Requests.Select(r => r.Split(' ')[1].Split('/').Last()));

            // Another sign-in starts the cache again.
            Utilities.ServerAccessToken = "another-user";
            // The new token clears the cache, so this call makes a fourth request.
            await provider.GetProjects(false);
            Assert.Equal(4, service.Requests.Count);
        }
    }
}
