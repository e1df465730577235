/*
 * Checks the timecard screens against the stub service: pay-period navigation and totals, the
 * detail list and its actions, punch edits inside a shift, and the approval turns between a
 * manager and an employee. The helpers parse the screen dump with regular expressions. Menu reads
 * the ids on the menu line, Row cuts one list row out of the dump, and At formats a time of today
 * the way the screen shows it. The last test depends on its steps running in order, because each
 * sign-in sees the status left by the previous user.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using DaltaRex.Fragments;
using PelriTra;
using Xunit;

namespace Tests
{
    /// <summary>The timecard jobs on the phone: totals, detail and status, punch edits, employees' timecards.</summary>
    public class TimecardTests : PhoneTestBase
    {
        /// <summary>
        /// Takes the line that starts with "menu: " and collects each word followed by a space and
        /// a quote; with no such line the array is empty, which Assert.Empty relies on.
        /// </summary>
        static string[] Menu => Regex.Matches(Regex.Match(Screen, "^menu: .*$", RegexOptions.Multiline).Value, @"(\w+) """).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>The text of row i of the list on screen.</summary>
        static string Row(int i) => Regex.Match(Screen, $@"\[{i}\]\n(.*?)(?=\n *\[\d+\]\n|\n *drawer:)", RegexOptions.Singleline).Groups[1].Value;

        /// <summary>
        /// This is 12-hour time with AM/PM, so At(19, 30) gives 07:30 PM in an English culture.
        /// </summary>
        static string At(int hour, int minute) => DateTime.Today.AddHours(hour).AddMinutes(minute).ToString("hh:mm tt");

        void OpenMyTimecard(string user, string password, bool last = true)
        {
            SignIn(user, password);
            Phone.Drawer("My timecard");
            // Prev opens the previous period; this is the default when last is left as true.
            if (last)
                Phone.Tap("btnPrev");
        }

        void OpenEmployeesTimecard(string search)
        {
            SignIn("manager", "manager1");
            Phone.Drawer("Timecards");
            Phone.Type("search_general", search + "\n");
            Phone.PickRow("lvList", 0);
            Phone.Tap("btnPrev");
        }

        [Fact]
        public void MyTimecardShowsEachPeriodsTotalsOfItsShiftsAndNextStopsAtTheCurrentPeriod()
        {
            OpenMyTimecard("ana", "ana1", false);
            Assert.Equal("Current pay period", Phone.Text("lblTimePeriod"));
            Assert.Equal("Working", Phone.Text("lblStatus"));
            Assert.False(Phone.Find("btnNext").Enabled);
            Phone.Tap("btnPrev");
            Phone.Tap("btnPrev");
            // Two periods back, the label shows dates instead of a name, and CalculateWeeks(-2,
            // ...) gives the expected start and, through its out parameter, the end.
            var from = Utilities.CalculateWeeks(-2, DateTime.Today, out var to);
            Assert.Equal(from.ToShortDateString() + " - " + to.ToShortDateString(), Phone.Text("lblTimePeriod"));
            Phone.Tap("btnNext");
            Assert.Equal("Last pay period", Phone.Text("lblTimePeriod"));
            Assert.Equal("Not submitted", Phone.Text("lblStatus"));
            var hm = Phone.Text("lblRegHoursValue").Split(':').Select(int.Parse).ToArray();
            Phone.Menu("timecard");
            double shifts = Regex.Matches(Screen, @"Reg: ([\d.,]+)").Sum(m => double.Parse(m.Groups[1].Value));
            Assert.True(shifts > 0);
            // The Reg values of the shifts, in decimal hours, must match the h:mm total within
            // 0.05 hours; for example, 7:30 counts as 7.5.
            Assert.InRange(hm[0] + hm[1] / 60.0 - shifts, -0.05, 0.05);
            Phone.Back();
            Phone.Tap("btnNext");
            Assert.Equal("Current pay period", Phone.Text("lblTimePeriod"));
            Assert.False(Phone.Find("btnNext").Enabled);
        }

        [Fact]
        public void ReviewingATimecardWithAnOpenPunchAsksFirstAndUndoReturnsItToPending()
        {
            // Ana clocked in two hours ago: her open punch is in this period (or the last, just after
            // midnight on a Sunday).
            OpenMyTimecard("ana", "ana1", Utilities.CalculateWeeks(0, DateTime.Now.AddHours(-2), out _).Date < Utilities.CalculateWeeks(0, DateTime.Now, out _).Date);
            Phone.Menu("timecard");
            // The open punch shows --:-- as its out time, and item_go_in is the only action.
            Assert.Contains("tvInOutTimeCD TextView \"--:--\"", Screen);
            Assert.Equal(new[] { "item_go_in" }, Menu);
            Phone.Menu("item_go_in");
            // This action warns first; after the confirmation, only item_clear_approval remains
            // and the totals read Submitted.
            Assert.Equal("Warning", Phone.Dialog.Title);
            Phone.DialogButton("positive");
            Assert.Equal(new[] { "item_clear_approval" }, Menu);
            Phone.Back();
            Assert.Equal("Submitted", Phone.Text("lblStatus"));
            Phone.Menu("timecard");
            Phone.Menu("item_clear_approval");
            Assert.Equal(new[] { "item_go_in" }, Menu);
        }

        [Fact]
        public void EditingAShiftMovesAPunchAddsAndDeletesALogButAShiftTheRulesKeepClosedDoesNotOpen()
        {
            OpenMyTimecard("ana", "ana1");
            Phone.Menu("timecard");
            Phone.PickRow("lview_timecards_detail", 0);
            // Row 0 opens the edit fragment. The taps set the first in time to 6:00, add a log
            // whose in time (message1#1) becomes 18:00, and set that log's out time (message#1) to
            // 19:30.
            Assert.NotNull(Shown<DetailedTimecardEditFragment>());
            Phone.Tap("timecard_row_message1");
            Phone.DialogTime(6, 0);
            Phone.Menu("menu_add_log");
            Phone.Tap("timecard_row_message1#1");
            Phone.DialogTime(18, 0);
            Phone.Tap("timecard_row_message#1");
            Phone.DialogTime(19, 30);
            Phone.Menu("menu_ok_edit");
            Assert.NotNull(Shown<DetailedTimecardFragment>());
            // Row 0 must list the in times 6:00 AM and 6:00 PM and the out time 7:30 PM, in that
            // order.
            Assert.Matches($"tvInTime TextView \"{At(6, 0)}\"[^[]*tvInTime TextView \"{At(18, 0)}\"[^[]*tvInOutTimeCD TextView \"{At(19, 30)}\"", Row(0));

            Phone.PickRow("lview_timecards_detail", 0);
            // Deleting the second log removes its 6:00 PM time and keeps the first.
            Phone.Tap("btnDelete#1");
            Phone.Menu("menu_ok_edit");
            Assert.Contains(At(6, 0), Row(0));
            Assert.DoesNotContain(At(18, 0), Row(0));

            Phone.Drawer("Log off");
            OpenMyTimecard("ben", "ben1");
            Phone.Menu("timecard");
            Phone.PickRow("lview_timecards_detail", 0);
            // For the other user's timecard, picking the row opens no edit fragment.
            Assert.Null(Shown<DetailedTimecardEditFragment>());
        }

        [Fact]
        public void TheManagerAndTheEmployeeTakeTurnsOnATimecardAndEachSeesTheOthersStatus()
        {
            // The employee list loads its next page when its last row shows.
            SignIn("chief", "chief1", "initech");
            Phone.Drawer("Timecards");
            // Row 20 does not exist until the long press on row 19 loads the next page.
            Assert.Null(Phone.Find("lblMainText#20"));
            Phone.LongPickRow("lvList", 19);
            Assert.NotNull(Phone.Find("lblMainText#21"));
            Phone.Drawer("Log off");

            OpenEmployeesTimecard("oka");
            Assert.Contains("\"Ben Okafor\"", Screen);
            Phone.Menu("timecard");
            // The manager first has only item_break_out, and after it item_approve and
            // item_break_in.
            Assert.Equal(new[] { "item_break_out" }, Menu);
            Phone.Menu("item_break_out");
            Assert.Equal(new[] { "item_approve", "item_break_in" }, Menu);

            Phone.Drawer("Log off");
            OpenMyTimecard("ben", "ben1");
            // The employee then finds the timecard Submitted, with item_go_out and item_reject
            // offered.
            Assert.Equal("Submitted", Phone.Text("lblStatus"));
            Phone.Menu("timecard");
            Assert.Equal(new[] { "item_go_out", "item_reject" }, Menu);
            Phone.Menu("item_reject");
            // Rejecting asks for a reason in a text dialog.
            Phone.Type("EditText", "Monday is short");
            Phone.DialogButton("positive");
            Assert.Equal(new[] { "item_clear_approval" }, Menu);
            // Undo returns to the manager's review, so the employee decides again.
            Phone.Menu("item_clear_approval");
            Assert.Equal(new[] { "item_go_out", "item_reject" }, Menu);
            // item_go_out hands the timecard back, so the manager sees item_approve and
            // item_break_in again.
            Phone.Menu("item_go_out");

            Phone.Drawer("Log off");
            OpenEmployeesTimecard("oka");
            Phone.Menu("timecard");
            Assert.Equal(new[] { "item_approve", "item_break_in" }, Menu);
            Phone.Menu("item_approve");
            // After approval the manager keeps only item_break_in, and the employee sees Approved
            // with no actions at all.
            Assert.Equal(new[] { "item_break_in" }, Menu);

            Phone.Drawer("Log off");
            OpenMyTimecard("ben", "ben1");
            Assert.Equal("Approved", Phone.Text("lblStatus"));
            Phone.Menu("timecard");
            Assert.Empty(Menu);
        }
    }
}
