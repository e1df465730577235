/*
 * Drives the manager's screens end to end through the simulated phone: the who-is-in list and its
 * detail view, the weekly geo punches, the add-time form with its employee picker, and an
 * employee's weekly schedule. Each test signs in through the base class against a fresh local
 * server, taps and types by view id, and reads back the text that Phone.Describe gives. Rows are
 * counted with a regex over that text. Several tests stop the server partway to check that a
 * failed search or load raises an alert, keeps the rows already listed and does not crash.
 * Expected week titles are computed from WeekStart, so they follow the calendar on the day the
 * tests run.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.StandIn;
using DaltaRex;
using DaltaRex.Fragments;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The manager's screens: who is in, geo punches, adding time with the employee picker, and
    /// the weekly schedule.
    /// </summary>
    public class ManagerScreensTests : PhoneTestBase
    {
        /// <summary>
        /// DayOfWeek counts Sunday as 0, so subtracting it gives the Sunday on or before today. On
        /// a Wednesday (3) this is today minus three days, and on a Sunday it is today itself.
        /// Every week title and day label below is derived from it.
        /// </summary>
        static readonly DateTime WeekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);

        /// <summary>
        /// The view id is used as a regex pattern, so callers escape brackets, as in the
        /// checked-row pattern. The count is how many times that id appears in the screen
        /// description, which the tests read as the number of list rows shown.
        /// </summary>
        static int Rows(string view) => Regex.Matches(Screen, view).Count;

        /// <summary>Clocks in at acme's Main Office; gives the punch's time as the screen shows it.</summary>
        static string PunchIn()
        {
            // The punch is accepted at these coordinates. The punch tests show that the base
            // class's default location is refused as outside the allowed location.
            Phone.SetLocation(40.75, -73.99);
            Phone.LongTap("btnClockInOut");
            // The label reads "Last punch: Today " followed by the time, so cutting that prefix
            // leaves only the time. For example, "Last punch: Today 09:15 AM" yields "09:15 AM",
            // which callers compare with the detail screens.
            return Phone.Text("lblLastPunchLogTravelTime").Substring("Last punch: Today ".Length);
        }

        [Fact]
        public async Task WhoIsInSearchesTheEmployeesAndShowsTheDayOfOne()
        {
            SignIn("manager", "manager1");
            var time = PunchIn();
            Phone.Drawer("Who is in");
            // Six rows show before filtering, and typing a surname into the search narrows the
            // list to one.
            Assert.Equal(6, Rows("lblMainText"));
            Phone.Type("search_general", "Silva");
            Assert.Equal(1, Rows("lblMainText"));
            Phone.PickRow("lvList", 0);
            Assert.NotNull(Shown<WhoIsInDetailsFragment>());
            // The expected shift depends on the weekday. Monday to Friday the detail shows the
            // 9-to-5 schedule, and on weekends it shows "Not available".
            bool workday = DateTime.Today.DayOfWeek != DayOfWeek.Saturday && DateTime.Today.DayOfWeek != DayOfWeek.Sunday;
            Assert.Equal(workday ? "09:00 AM - 05:00 PM" : "Not available", Phone.Text("whoIsInSchedule"));
            Assert.Equal(new[] { "Field Services", "Main Office", "J100" }, new[] { Phone.Text("whoIsInDepartment"), Phone.Text("whoIsInLocation"), Phone.Text("whoIsInJobCode") });
            Assert.StartsWith("Working", Phone.Text("whoIsInStatus"));

            Phone.Back();
            // The manager's own entry carries the punch made at the start. Its time-in must equal
            // the time cut from the last-punch label, and it has no time-out yet.
            Phone.Drawer("Maria Lopez");
            Assert.Equal(time, Phone.Text("whoIsInTimeIn"));
            Assert.Equal("Not available", Phone.Text("whoIsInTimeOut"));

            // a search that fails leaves the rows shown, and a tap opens the one it shows
            Phone.Back();
            // With the server stopped the search fails with an alert, and the list keeps its
            // unfiltered rows. The tap that follows must open the row as shown, not a stale search
            // result.
            await SearchOffline("Okafor");
            Phone.Drawer("Maria Lopez");
            Assert.Empty(Phone.Crashes);
            // SelectedEmployeeIn is the employee the detail fragment was opened for.
            Assert.Equal("Maria Lopez", Shown<WhoIsInDetailsFragment>().SelectedEmployeeIn.Name);
        }

        [Fact]
        public async Task GeoPunchesShowTheWeeksPunchesAndNextStopsAtThisWeek()
        {
            // Week(w) gives the Sunday-to-Saturday span w weeks from the current one, formatted in
            // the invariant culture. For example, w = -1 gives the previous Sunday through the
            // previous Saturday, as "MMM dd - MMM dd".
            string Week(int w) => WeekStart.AddDays(7 * w).ToString("MMM dd", CultureInfo.InvariantCulture) + " - " + WeekStart.AddDays(7 * w + 6).ToString("MMM dd", CultureInfo.InvariantCulture);
            SignIn("manager", "manager1");
            var time = PunchIn();
            Phone.Drawer("Geo punches");
            Phone.Drawer("Maria Lopez");
            // An employee's geo punches open on the current week, which shows in the activity
            // title.
            Assert.Equal(Week(0), Phone.Activity.Title);
            AssertShows("\"Maria Lopez\" at 40.75, -73.99: ");
            // Each entry shows the day, formatted as "ddd MMM dd ", followed by the punch time cut
            // by PunchIn.
            AssertShows(DateTime.Today.ToString("ddd MMM dd ", CultureInfo.InvariantCulture) + time);
            Phone.Menu("action_geo_punch_user_back");
            Assert.Equal(Week(-1), Phone.Activity.Title);
            // The previous week holds an earlier punch at the same coordinates that carries a
            // street address. Today's date must not appear in that week.
            AssertShows("-73.99: 100 Main St\\n");
            Assert.DoesNotContain(DateTime.Now.ToString("ddd MMM dd", CultureInfo.InvariantCulture), Screen);

            // Next is pressed twice from last week but stops at the current week. The title then
            // checks that it never moves into a future week.
            Phone.Menu("action_geo_punch_user_next");
            Phone.Menu("action_geo_punch_user_next");
            Assert.Equal(Week(0), Phone.Activity.Title);
            // Back still works after next has reached its limit.
            Phone.Menu("action_geo_punch_user_back");
            Assert.Equal(Week(-1), Phone.Activity.Title);

            // a search that fails leaves the rows shown, and a tap opens the one it shows
            Phone.Back();
            await SearchOffline("Okafor");
            Phone.Drawer("Maria Lopez");
            Assert.Empty(Phone.Crashes);
            Assert.NotNull(Shown<GeoPuncDetailsFragment>());
        }

        [Fact]
        public async Task TheScheduleShowsEachWeeksShiftsAndAbsencesNoScheduleAndAFailedLoad()
        {
            // These are the same spans as in the geo punch test, but formatted in the current
            // culture rather than the invariant one.
            string Week(int w) => string.Format("{0:MMM dd} - {1:MMM dd}", WeekStart.AddDays(7 * w), WeekStart.AddDays(7 * w + 6));
            SignIn("ana", "ana1");
            Phone.Drawer("My schedule");
            Assert.Equal(Week(0), Phone.Activity.Title);
            // The current week shows a shift that starts at 09:00 AM.
            AssertShows("lblStartDate TextView \"09:00 AM - \"");
            Phone.Menu("WeeklyScheduleNext");
            Assert.Equal(Week(1), Phone.Activity.Title);
            // Day 8 from WeekStart is the Monday of next week, and its day-of-month label must
            // show.
            AssertShows("tvMonthDay TextView \"" + WeekStart.AddDays(8).ToString("dd") + "\"");
            // ana's approved absence, three days ago: its row shows and takes a tap
            bool lastWeek = DateTime.Today.AddDays(-3) < WeekStart;
            Phone.Menu("WeeklyScheduleBack");
            if (lastWeek)
                Phone.Menu("WeeklyScheduleBack");
            Assert.Equal(Week(lastWeek ? -1 : 0), Phone.Activity.Title);
            // This takes the text before the first "Personal" card. Its tvWeekDay labels, minus
            // one, give the index of the day row under which the absence shows.
            var rows = Screen.Substring(0, Screen.IndexOf("lblLocationCard TextView \"Personal\""));
            Phone.PickRow("weekly_list", Regex.Matches(rows, "tvWeekDay").Count - 1);
            Assert.Empty(Phone.Crashes);

            // From week 0 it takes three backs, and from week -1 two backs, so both paths reach
            // three weeks ago, where no schedule exists.
            Phone.Menu("WeeklyScheduleBack");
            Phone.Menu("WeeklyScheduleBack");
            if (!lastWeek)
                Phone.Menu("WeeklyScheduleBack");
            AssertShows("imgNoSchedule ImageView @drawable/iclock_sin_reloj");
            // With the server stopped, loading the next week must raise an alert with a message
            // rather than crash.
            await server.StopAsync();
            Phone.Menu("WeeklyScheduleNext");
            Assert.False(string.IsNullOrEmpty(Phone.Dialog.Message));
        }

        [Fact]
        public async Task AddTimeSendsThePickedTimeForTheChosenEmployeesAndTheirTimecardShowsIt()
        {
            SignIn("manager", "manager1");
            Phone.SetLocation(40.75, -73.99);
            Phone.Drawer("Add time");
            Assert.Equal(DateTime.Today.ToLongDateString(), Phone.Text("AddTimeFragment_lblDateValue"));
            // The time and AM/PM labels are joined and parsed as "hh:mm tt". The parsed time must
            // be within two minutes of now, so the form starts at the current time.
            var shown = DateTime.ParseExact(Phone.Text("AddTimeFragment_lblTimeValue") + " " + Phone.Text("AddTimeFragment_lblAMPM"), "hh:mm tt", null);
            Assert.True(Math.Abs((DateTime.Now - shown).TotalMinutes) < 2);
            // Sending before choosing a project, job and employees is refused with an alert.
            Phone.Tap("AddTimeFragment_btnAddTime");
            Assert.False(string.IsNullOrEmpty(Phone.Dialog.Message));
            Phone.DialogButton("positive");

            Phone.Tap("AddTimeFragment_btnProjects");
            Phone.DialogItem("City Library");
            Phone.Tap("AddTimeFragment_btnJobCodes");
            Phone.DialogItem("Wiring");
            Phone.Tap("AddTimeFragment_btnEmployees");
            // The employees button opens a separate picker activity. It lists two employees for
            // the chosen project and job.
            Assert.IsType<EmployeeSelectorActivity>(Phone.Activity);
            Assert.Equal(2, Rows("android.Text1"));
            AssertShows("\"Ben Okafor\"");
            // The filter menu offers departments and positions. Filtering by the Technician
            // position leaves one row.
            AssertShows("action_filter \"Filter\", menu_filter_department \"Departments\", menu_filter_position \"Positions\"");
            Phone.Menu("action_filter");
            Phone.Menu("menu_filter_position");
            Phone.DialogItem("Technician");
            Phone.DialogButton("positive");
            Assert.Equal(1, Rows("android.Text1"));
            Phone.Type("searchView", "Oka");
            Phone.PickRow("lv_employees", 0);
            Phone.Menu("action_done");
            // The button text begins with the number of employees chosen.
            Assert.StartsWith("1 ", Phone.Text("AddTimeFragment_btnEmployees"));

            Phone.Tap("AddTimeFragment_lblTimeValue");
            Phone.DialogTime(6, 30);
            // The time dialog's 6:30 is shown as "06:30", and the AM/PM part goes to its own
            // label.
            Assert.Equal("06:30", Phone.Text("AddTimeFragment_lblTimeValue"));
            Phone.Tap("AddTimeFragment_btnAddTime");
            Assert.NotNull(Phone.Snackbar);
            Phone.Drawer("Timecards");
            Phone.Drawer("Ben Okafor");
            Phone.Menu("timecard");
            // The chosen employee's timecard shows the 06:30 AM in-time, so the picked time, not
            // the current one, was sent.
            AssertShows("tvInTime TextView \"06:30 AM\"");

            // a search that fails leaves the rows shown, and a tap opens the one it shows
            Phone.Drawer("Timecards");
            await SearchOffline("Silva");
            Phone.Drawer("Ben Okafor");
            Assert.Empty(Phone.Crashes);
            Assert.Equal("Ben Okafor", Phone.Activity.Title);
            // With the server stopped, further loads can raise more than one alert. Each is
            // confirmed until none is left.
            while (Phone.Dialog.Title != null)
                Phone.DialogButton("positive");

            // Without the server time the form still takes a picked time.
            Phone.Drawer("Add time");
            // Offline, the add-time screen first raises an alert. After it is dismissed, the time
            // picker must still set the label without a crash.
            Phone.DialogButton("positive");
            Phone.Tap("AddTimeFragment_lblTimeValue");
            Phone.DialogTime(6, 30);
            Assert.Empty(Phone.Crashes);
            Assert.Equal("06:30", Phone.Text("AddTimeFragment_lblTimeValue"));
        }

        [Fact]
        public async Task WhoIsInAndTheEmployeePickerLoadTheNextPageAtTheEndAndSelectAllChecksEveryRow()
        {
            SignIn("chief", "chief1", "initech");
            Phone.Drawer("Who is in");
            // The first page holds 20 rows. Long-pressing the last one (index 19) loads the next
            // page, which brings the list to 22.
            Assert.Equal(20, Rows("lblMainText"));
            Phone.LongPickRow("lvList", 19);
            Assert.Equal(22, Rows("lblMainText"));

            Phone.Drawer("Add time");
            Phone.Tap("AddTimeFragment_btnEmployees");
            Assert.Equal(20, Rows("android.Text1"));
            Phone.LongPickRow("lv_employees", 19);
            Assert.Equal(22, Rows("android.Text1"));
            Phone.Tap("ctv_toggle_all");
            // The brackets in "[x]" are escaped because Rows treats its argument as a regex. All
            // 22 rows must be checked.
            Assert.Equal(22, Rows("android.Text1 CheckedTextView \\[x\\]"));
            Phone.Menu("action_done");
            Assert.StartsWith("22 ", Phone.Text("AddTimeFragment_btnEmployees"));

            // offline: a failed search leaves the rows shown, select all fails without a crash,
            // and a tap checks the row it shows
            Phone.Tap("AddTimeFragment_btnEmployees");
            // The server stops while the picker is open. Both the search and select all then fail
            // with alerts, which are dismissed.
            await server.StopAsync();
            Phone.Type("searchView", "Okafor");
            Phone.DialogButton("positive");
            Phone.Tap("ctv_toggle_all");
            Phone.DialogButton("positive");
            Phone.PickRow("lv_employees", 1);
            Assert.Empty(Phone.Crashes);
            Phone.Menu("action_done");
            // Only the row tapped after reopening the picker is counted. The 22 chosen earlier are
            // not carried into this visit.
            Assert.StartsWith("1 ", Phone.Text("AddTimeFragment_btnEmployees"));
        }
    }
}
