/*
 * Checks the time-sheet screens end to end against the stub service: period navigation and totals,
 * the manager's paged and searchable employee list, deleting entries, status changes, and adding
 * an entry field by field. Helpers open last week's details, read the status from the totals
 * screen, count detail rows and turn h:mm text into minutes so that totals can be compared with
 * sums. Refused runs steps while the service's Store holds no tokens, so every call in them fails
 * as for an expired session. It then restores the tokens, so the next steps run signed in again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Android.Widget;
using Microsoft.Extensions.DependencyInjection;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>The time-sheet jobs on the phone: totals, employees' time sheets, details and status, adding and editing entries.</summary>
    public class TimeSheetTests : PhoneTestBase
    {
        /// <summary>
        /// The parts fold left to right as hours*60+minutes, so "3:05" gives 3*60+5 = 185; a text
        /// without a colon is just its one number.
        /// </summary>
        static int Minutes(string hm) => hm.Split(':').Select(int.Parse).Aggregate((h, m) => h * 60 + m);

        /// <summary>
        /// This reads the adapter of the details list, so it throws when that list is not on
        /// screen.
        /// </summary>
        static int Rows => ((ListView)Phone.Find("timesheetDetails_listview_log")).Adapter.Count;

        /// <summary>The server refuses the calls that the steps make, as for an expired session, and knows the sign-in again after them.</summary>
        void Refused(Action steps)
        {
            var store = server.Services.GetRequiredService<Store>();
            // A copy is taken first because Clear empties the same dictionary that the restore
            // loop fills again.
            var tokens = new Dictionary<string, U>(store.Tokens);
            lock (store) store.Tokens.Clear();
            steps();
            // Restoring by key keeps the Store's own dictionary instance, and any token added
            // during the steps stays as well.
            lock (store) foreach (var t in tokens) store.Tokens[t.Key] = t.Value;
        }

        /// <summary>Last week's details of the signed-in user, or of the employee searched for.</summary>
        void OpenLastWeek(string user, string password, string employee = null)
        {
            SignIn(user, password);
            if (employee == null)
                Phone.Drawer("My time sheet");
            else
            {
                Phone.Drawer("Time sheets");
                // The newline submits the search, and the first result row is then opened.
                Phone.Type("search_general", employee + "\n");
                Phone.PickRow("lvMain", 0);
            }
            // Prev steps from the current period to the last one before the details open.
            Phone.Tap("btnPrev");
            Phone.Menu("mnuTimesheetDetail");
        }

        /// <summary>Back to the totals: the status they show; then the details again.</summary>
        static string StatusThenDetails()
        {
            // The status shows only on the totals screen, so this goes back, reads lblStatus, then
            // reopens the details for the next menu action.
            Phone.Back();
            var status = Phone.Text("lblStatus");
            Phone.Menu("mnuTimesheetDetail");
            return status;
        }

        [Fact]
        public void MyTimeSheetTotalsEachPeriodFromItsEntriesAndNextStopsAtTheCurrentPeriod()
        {
            SignIn("ana", "ana1");
            Phone.Drawer("My time sheet");
            Assert.Equal("Current time sheet", Phone.Text("lblTimePeriod"));
            // Next starts disabled in the current period, and Prev followed by Next returns there.
            Assert.False(Phone.Find("btnNext").Enabled);
            Phone.Tap("btnPrev");
            Assert.Equal("Last time sheet", Phone.Text("lblTimePeriod"));
            int total = Minutes(Phone.Text("lblTotHours"));
            Phone.Menu("mnuTimesheetDetail");
            Assert.True(Rows > 0);
            // The last period's total must equal the sum of every detail row's hours, with row i
            // read from lblHours#i.
            Assert.Equal(Enumerable.Range(0, Rows).Sum(i => Minutes(Phone.Text("lblHours#" + i))), total);
            Phone.Back();
            Phone.Tap("btnNext");
            Assert.Equal("Current time sheet", Phone.Text("lblTimePeriod"));
        }

        [Fact]
        public void TheManagersListOfTimeSheetUsersPagesAndSearchesAndOpensTheChosenOnesTotals()
        {
            SignIn("chief", "chief1", "initech");
            Phone.Drawer("Time sheets");
            var list = (ListView)Phone.Find("lvMain");
            // The list shows 20 users at first. A long press on row 19, the last one, loads one
            // more row, and a user further down is still absent.
            Assert.Equal(20, list.Adapter.Count);
            Phone.LongPickRow("lvMain", 19);
            Assert.Equal(21, list.Adapter.Count);
            Assert.DoesNotContain("Vera Vance", Screen);
            Phone.Type("search_general", "nash\n");
            // The search leaves one match, and its row opens that employee's current totals with
            // the name as the title.
            Assert.Equal(1, ((ListView)Phone.Find("lvMain")).Adapter.Count);
            Phone.PickRow("lvMain", 0);
            Assert.Equal("Nina Nash", Phone.Activity.Title);
            Assert.Equal("Current time sheet", Phone.Text("lblTimePeriod"));
        }

        [Fact]
        public void DetailsDeleteAnEntryAfterAskingAndTheStatusItemsChangeTheStatusTheTotalsShow()
        {
            OpenLastWeek("ana", "ana1");
            int rows = Rows;
            // The delete tried while refused must leave the row count unchanged; only the second
            // try, after the Delete entry dialog, removes a row.
            Refused(() => { Phone.Tap("imgDelete"); Phone.DialogButton("positive"); });
            Assert.Equal(rows, Rows);
            Phone.Tap("imgDelete");
            Assert.Equal("Delete entry", Phone.Dialog.Title);
            Phone.DialogButton("positive");
            Assert.Equal(rows - 1, Rows);
            Phone.Menu("timesheetDetails_menu_submit");
            // After submit the delete icons are gone, while the totals still read In progress.
            Assert.Null(Phone.Find("imgDelete"));
            Assert.Equal("In progress", StatusThenDetails());
            Phone.Drawer("Log off");

            // The manager opens the same user's last week through the search and sees the deletion
            // there too.
            OpenLastWeek("manager", "manager1", "silva");
            Assert.Equal(rows - 1, Rows);
            // Refusing asks for a reason in a text dialog. The two menu items after it move the
            // status to In progress and then to Approved, and each step is checked on the totals
            // screen.
            Phone.Menu("timesheetDetails_menu_refuse_manager");
            Phone.Type("EditText", "Friday is missing");
            Phone.DialogButton("positive");
            Assert.Equal("Rejected", StatusThenDetails());
            Phone.Menu("timesheetDetails_menu_remove_approve_manager");
            Assert.Equal("In progress", StatusThenDetails());
            Phone.Menu("timesheetDetails_menu_remove_manager");
            Assert.Equal("Approved", StatusThenDetails());
        }

        [Fact]
        public void AnAddedEntryShowsInDetailsAndTotalsAndOpensForEditWithItsOwnValues()
        {
            OpenLastWeek("ana", "ana1");
            int rows = Rows;
            Phone.Back();
            int total = Minutes(Phone.Text("lblTotHours"));
            Phone.Menu("mnuTimesheetDetail");
            Phone.Menu("timesheetDetails_menu_add");
            // This is last week's Sunday: subtracting the day-of-week index reaches this week's
            // Sunday, and 7 more days reach the previous one, so on a Wednesday (3) it is 10 days
            // back.
            var sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek - 7);
            Phone.Tap("txtDate");
            // Seven days later is this week's Sunday, outside the period being edited, so the date
            // is refused with a snackbar.
            Phone.DialogDate(sunday.AddDays(7).Year, sunday.AddDays(7).Month, sunday.AddDays(7).Day);
            Assert.Equal("The date must be inside the time sheet period.", Phone.Snackbar);
            Phone.Tap("txtDate");
            Phone.DialogDate(sunday.Year, sunday.Month, sunday.Day);
            // Each picker is first opened while refused; dismissing the error with the negative
            // button must leave no loading panel behind.
            Refused(() => Phone.Tap("btnProject"));
            Phone.DialogButton("negative");
            Assert.Null(Phone.Find("pnlLoading"));
            Refused(() => Phone.Tap("txtJob"));
            Phone.DialogButton("negative");
            Assert.Null(Phone.Find("pnlLoading"));
            Phone.Tap("btnProject");
            Phone.DialogItem("Harbor Bridge");
            Phone.Tap("txtJob");
            // The job list offers only the jobs of the project just chosen.
            Assert.Equal(new[] { "Assembly", "Inspection" }, Phone.Dialog.Items);
            Phone.DialogItem("Inspection");
            Phone.Tap("txtHoursNumber");
            // 3 hours and 5 minutes make 185 minutes, which the totals check at the end expects.
            Phone.DialogNumber("nupHours", 3);
            Phone.DialogNumber("nupMinutes", 5);
            Phone.DialogButton("positive");
            Phone.Tap("btnQuantity");
            Phone.Type("EditText", "2.5");
            Phone.DialogButton("positive");
            Phone.Tap("txtDeparmentCode");
            Phone.DialogItem("Operations");
            Phone.Tap("txtLocationCode");
            Phone.DialogItem("North Warehouse");
            Phone.Tap("txtNote");
            Phone.Type("EditText", "Checked the rails");
            Phone.DialogButton("positive");
            // A refused save must add nothing, so the count below grows by exactly one.
            Refused(() => Phone.Menu("btnSaveTimeSheet"));
            Phone.Menu("btnSaveTimeSheet");

            Assert.Equal(rows + 1, Rows);
            Assert.Equal("SUN", Phone.Text("lblMonth"));
            Assert.Equal("Inspection", Phone.Text("lblJob"));
            Assert.Equal("3:05", Phone.Text("lblHours"));
            Phone.PickRow("timesheetDetails_listview_log", 0);
            // The new entry is row 0, and opening it shows each field as saved, with coded values
            // as [code] name.
            Assert.Equal(sunday.ToLongDateString(), Phone.Text("txtDate"));
            Assert.Equal("[J110] Inspection", Phone.Text("txtJob"));
            Assert.Equal("2.5", Phone.Text("btnQuantity"));
            Assert.Equal("[10] Operations", Phone.Text("txtDeparmentCode"));
            Assert.Equal("[L2] North Warehouse", Phone.Text("txtLocationCode"));
            Assert.Equal("Checked the rails", Phone.Text("txtNote"));
            Phone.Menu("btnEditAction");
            Phone.Tap("txtHoursNumber");
            // Edit mode reopens the hours picker at the saved 3 and 5.
            AssertShows("nupHours NumberPicker 3 ");
            AssertShows("nupMinutes NumberPicker 5 ");
            Phone.Back();

            Phone.Drawer("My time sheet");
            Phone.Tap("btnPrev");
            // Last week's totals, reopened from the drawer, grow by the 185 minutes of the new
            // entry.
            Assert.Equal(total + 185, Minutes(Phone.Text("lblTotHours")));
        }
    }
}
