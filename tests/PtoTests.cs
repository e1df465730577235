/*
 * Tests paid time off: the balance per absence type, an employee's request built from date ranges
 * and checked for bad input, the request history, and the manager's approval and disapproval. Ask
 * posts requests straight to the service over HTTP with its own token, so a test can seed waiting
 * requests before the app signs in. Waiting turns the screen description into "name/type" pairs,
 * whose order the tests compare. Expected hours come from the server's seeded balances and
 * requests and from the hours each test asks for.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.StandIn;
using DaltaRex;
using DaltaRex.Fragments;
using Xunit;

namespace Tests
{
    /// <summary>Paid time off: balances, a request, the history, and the manager's approval.</summary>
    public class PtoTests : PhoneTestBase
    {
        /// <summary>
        /// Day(n) gives midnight of today plus n days. All dates in these tests are relative, so
        /// they hold on any run date.
        /// </summary>
        static DateTime Day(int n) => DateTime.Today.AddDays(n);

        /// <summary>
        /// Taps a date label, then answers the date dialog it opens with the given year, month and
        /// day.
        /// </summary>
        static void PickDate(string label, DateTime d)
        {
            Phone.Tap(label);
            Phone.DialogDate(d.Year, d.Month, d.Day);
        }

        /// <summary>The waiting requests the list shows, as "name/type".</summary>
        static string[] Waiting() => Regex.Matches(Screen, "lblMainText TextView \"([^\"]*)\"\\s+lblSecondaryText TextView \"([^\"]*)\"")
            .Select(m => m.Groups[1].Value + "/" + m.Groups[2].Value).ToArray();

        /// <summary>An employee's request sent straight to the service, one day each from today + from.</summary>
        async Task Ask(string user, string password, int type, int from, int days, double hours, string note)
        {
            // A new client is made for each call, so nothing is shared with the app's session.
            using var http = new HttpClient { BaseAddress = new Uri(Url) };
            var login = new HttpRequestMessage(HttpMethod.Post, "/api/employee/login");
            // The encoded Basic credential joins the company, user and password with colons, and
            // the company here is always acme.
            login.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("acme:" + user + ":" + password)));
            // The login response's X-AccessToken header is added to the client's default headers,
            // so the request posted next carries it. First throws if the login returns no such
            // header.
            http.DefaultRequestHeaders.Add("X-AccessToken", (await http.SendAsync(login)).Headers.GetValues("X-AccessToken").First());
            // Enumerable.Range(from, days) gives consecutive offsets; from 20 with 4 days gives
            // days 20 to 23. Each day is converted with PelriTra.Converters.ToMls1970 and joined
            // into a JSON array.
            var dates = string.Join(",", Enumerable.Range(from, days).Select(i => PelriTra.Converters.ToMls1970(Day(i))));
            // TotalHours is the hours for each day, not for the whole request, as the
            // negative-balance test's arithmetic shows.
            var body = "{\"Type\":" + type + ",\"Dates\":[" + dates + "],\"TotalHours\":" + hours + ",\"Note\":\"" + note + "\"}";
            (await http.PostAsync("/api/employee/ecpto", new StringContent(body, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        }

        [Fact]
        public void BalancesListEachAbsenceTypeWithTheHoursAvailable()
        {
            SignIn("ana", "ana1");
            Phone.Drawer("Paid time off");
            // Personal: 8 h a year less the 4 h already approved.
            AssertShows("lblTitle TextView \"Vacation\"\n          lblSubtitle TextView \"40:00\"");
            AssertShows("lblTitle TextView \"Sick\"\n          lblSubtitle TextView \"24:00\"");
            AssertShows("lblTitle TextView \"Personal\"\n          lblSubtitle TextView \"4:00\"");
        }

        [Fact]
        public void ARequestWithDateRangesIsSentAndRefusedInputShowsItsMessage()
        {
            SignIn("ana", "ana1");
            Phone.Drawer("Paid time off");
            // The first absence type is Vacation, with 40 hours available.
            Phone.PickRow("lvAbsenceTypes", 0);
            AssertShows("lblAvailableHours TextView \"Hours available: 40:00\"");
            // An empty reason is refused before any dates are checked.
            Phone.Tap("btnSubmit");
            Assert.Contains("Reason: this field is required", Phone.Dialog.Message);
            Phone.DialogButton("positive");
            Phone.Type("tbAbsenceReason", "Trip");
            // A from date after the to date still adds a range. The refusal comes only when the
            // request is submitted.
            PickDate("lblFromDate", Day(5));
            PickDate("lblToDate", Day(3));
            Phone.Tap("btnAddDateInteval");
            Phone.Tap("btnSubmit");
            Assert.Contains("the dates are not valid", Phone.Dialog.Message);
            Phone.DialogButton("positive");

            // Ranges in any order: the history reads the days first to last.
            PickDate("lblFromDate", Day(12));
            PickDate("lblToDate", Day(13));
            Phone.Tap("btnAddDateInteval");
            PickDate("lblFromDate", Day(10));
            Phone.Tap("btnAddDateInteval");
            PickDate("lblFromDate", Day(7));
            PickDate("lblToDate", Day(8));
            Phone.Tap("btnAddDateInteval");
            AssertShows(Day(10).ToString("MMMM dd yyyy"));
            // The second row, the one with day 10, is selected and removed, which leaves four
            // days: 7, 8, 12 and 13.
            Phone.LongPickRow("lvDateIntervals", 1);
            Phone.Tap("btnRemoveDateInteval");
            Assert.DoesNotContain(Day(10).ToString("MMMM dd yyyy"), Screen);
            Phone.Type("tbHours", "7");
            Phone.Type("tbMinutes", "05");
            Phone.Tap("btnSubmit");
            Assert.Equal("Done.", Phone.Snackbar);
            // A successful send clears the reason field.
            Assert.Equal("", Phone.Text("tbAbsenceReason"));

            // The service holds the four days at 7:05 each.
            Phone.Back();
            Phone.Menu("pto_history");
            // The history shows the first and last requested days. The total is four days at 7:05
            // each: 4 × 425 minutes = 1700 minutes = 28:20.
            AssertShows("lblDateRange TextView \"" + Day(7).ToString("MMMM dd, yyyy") + " to " + Day(13).ToString("MMMM dd, yyyy") + "\"\n"
                + "        lblHours TextView \"7:05 hours - Total 28:20\"\n        lblReason TextView \"Trip\"");
        }

        [Fact]
        public void TheHistoryListsTheUsersRequestsNewestFirst()
        {
            SignIn("ana", "ana1");
            Phone.Drawer("Paid time off");
            Phone.Menu("pto_history");
            Assert.IsType<PtoHistoryActivity>(Phone.Activity);
            // The approved personal absence is listed before the pending vacation request.
            Assert.Equal("Personal|Vacation", string.Join("|", Regex.Matches(Screen, "lblAbsenceType TextView \"([^\"]*)\"").Select(m => m.Groups[1].Value)));
            // The approved row ends with a checkmark, and the pending row ends with a green arrow.
            AssertShows("lblAbsenceStatus TextView \"Approved\"\n        lblDateRange TextView \"" + Day(-3).ToString("MMMM dd, yyyy") + "\"\n"
                + "        lblHours TextView \"4:00 hours - Total 4:00\"\n        lblReason TextView \"Bank errand\"\n        imgActionIndicator ImageView @drawable/checkmark_icon");
            AssertShows("lblAbsenceStatus TextView \"Pending\"\n        lblDateRange TextView \"" + Day(7).ToString("MMMM dd, yyyy") + " to " + Day(8).ToString("MMMM dd, yyyy") + "\"\n"
                + "        lblHours TextView \"8:00 hours - Total 16:00\"\n        lblReason TextView \"Family trip\"\n        imgActionIndicator ImageView @drawable/arrow_right_green");
        }

        [Fact]
        public void TheManagerApprovesAndDisapprovesAndTheEmployeeSeesTheOutcome()
        {
            SignIn("manager", "manager1");
            Phone.Drawer("Absence requests");
            // The trailing newline submits the search.
            Phone.Type("search_general", "ben\n");
            Assert.Equal(new[] { "Ben Okafor/Sick", "Ben Okafor/Vacation" }, Waiting());
            // Vacation may not go below zero: 3 days of 8 h against 16 h left.
            Phone.PickRow("lvList", 1);
            AssertShows("txt_requested_dates_detail TextView \"" + string.Join("; ", new[] { 10, 11, 12 }.Select(i => Day(i).ToString("MMM dd, yyyy"))) + "\"");
            // The request is for 24.00 hours, three days at 8 h each. Against the 16 h left,
            // approval is refused.
            AssertShows("txt_hrequested_detail TextView \"24.00\"");
            Phone.Tap("btn_approve");
            Assert.Contains("not enough hours", Phone.Dialog.Message);
            Phone.DialogButton("positive");
            // Disapproving asks for a reason in a text dialog.
            Phone.Tap("btn_disapprove");
            Phone.Type("EditText", "Busy week");
            Phone.DialogButton("positive");
            Assert.NotNull(Shown<AbsenceRequestsFragment>());
            // Back on the list, the search no longer applies, so another employee's request shows
            // again.
            Assert.Equal(new[] { "Ana Silva/Vacation", "Ben Okafor/Sick" }, Waiting());
            // Row 1 is now the sick request, and approving it leaves one request waiting.
            Phone.PickRow("lvList", 1);
            Phone.Tap("btn_approve");
            Assert.Equal(new[] { "Ana Silva/Vacation" }, Waiting());

            Phone.Drawer("Log off");
            SignIn("ben", "ben1");
            Phone.Drawer("Paid time off");
            // Approving the sick request brings that balance down to 0:00.
            AssertShows("lblTitle TextView \"Sick\"\n          lblSubtitle TextView \"0:00\"");
            Phone.Menu("pto_history");
            AssertShows("lblAbsenceStatus TextView \"Disapproved\"");
            // The approved request shows a checkmark next to its reason.
            AssertShows("lblReason TextView \"Doctor appointment\"\n        imgActionIndicator ImageView @drawable/checkmark_icon");
        }

        [Fact]
        public async Task ANegativeBalanceIsApprovedAfterAskingWhereTheTypeAllowsIt()
        {
            // Type 2 is Sick, and the request is for days 20 to 23 at 8 h each.
            await Ask("ana", "ana1", 2, 20, 4, 8, "Flu");
            SignIn("manager", "manager1");
            Phone.Drawer("Absence requests");
            // The seeded request is fourth in the waiting list, after the three the server already
            // holds.
            Phone.PickRow("lvList", 3);
            AssertShows("txt_reason_detail TextView \"Flu\"");
            Phone.Tap("btn_approve");
            // Sick may go below zero, so approval asks first, and confirming approves the request.
            Assert.Contains("negative balance", Phone.Dialog.Message);
            Phone.DialogButton("positive");
            Assert.DoesNotContain("Ana Silva/Sick", Waiting());

            Phone.Drawer("Log off");
            SignIn("ana", "ana1");
            Phone.Drawer("Paid time off");
            // The sick balance of 24:00 shown in the balances test, less 4 × 8 h = 32 h, leaves
            // -8:00.
            AssertShows("lblTitle TextView \"Sick\"\n          lblSubtitle TextView \"-8:00\"");
        }

        [Fact]
        public async Task TheWaitingListLoadsTheNextPageAtItsEnd()
        {
            // This seeds 20 one-hour sick requests for days 30 to 49, with reasons r0 to r19.
            for (int i = 0; i < 20; i++)
                await Ask("ben", "ben1", 2, 30 + i, 1, 1, "r" + i);
            SignIn("manager", "manager1");
            Phone.Drawer("Absence requests");
            // The first page holds 20 requests.
            Assert.Equal(20, Waiting().Length);
            // Holding the last row scrolls it into view; the list has no long-press action.
            Phone.LongPickRow("lvList", 19);
            // The next page adds the rest: 20 seeded here plus the 3 the server already holds
            // gives 23.
            Assert.Equal(23, Waiting().Length);
            // a search that fails leaves the rows shown, and a tap opens the one it shows
            await SearchOffline("ana");
            // Row 22, the last, is the final seeded request, r19, which shows the tap opened the
            // row as listed.
            Phone.PickRow("lvList", 22);
            Assert.Empty(Phone.Crashes);
            AssertShows("txt_reason_detail TextView \"r19\"");
        }
    }
}
