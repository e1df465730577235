/*
 * Exercises the punch screen: punching by holding the button, the allowed-location check, choosing
 * a job and a geolocation, the required photo, and the punch reminder and its setting. Data
 * reaches the server's Store through dependency injection, so tests can read stored punches or add
 * one before signing in. One test starts a second server for another company and points the app at
 * it from the login settings.
 */
using System;
using System.Linq;
using Android.StandIn;
using DaltaRex;
using DaltaRex.Fragments;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Clock in and out on the punch screen (TravelTimeFragment): the location, the geolocation
    /// and job choices, the punch photo, the reminders and the reminder setting.
    /// </summary>
    public class PunchTests : PhoneTestBase
    {
        /// <summary>
        /// This is the same Store instance the running server writes punches to.
        /// </summary>
        Store Data => server.Services.GetRequiredService<Store>();

        [Fact]
        public void HoldingThePunchButtonPunchesAndTheLastPunchWhoIsInAndTimecardShowIt()
        {
            SignIn("manager", "manager1");
            Assert.Equal("Clock in", Phone.Text("btnClockInOut"));
            Phone.LongTap("btnClockInOut");
            // The base class's default location is outside the allowed area, so the first hold is
            // refused.
            Assert.Equal("Outside the allowed location", Phone.Dialog.Title);
            Phone.DialogButton("positive");

            Phone.SetLocation(40.75, -73.99);
            Phone.LongTap("btnClockInOut");
            Assert.Equal("Clock out", Phone.Text("btnClockInOut"));
            var last = Phone.Text("lblLastPunchLogTravelTime");
            Assert.StartsWith("Last punch: Today ", last);
            Phone.Drawer("Who is in");
            // After the punch, the who-is-in list shows the manager as working.
            Assert.Matches("\"Maria Lopez\"\\s+lblSecondaryText TextView \"Working", Screen);
            Phone.Drawer("My timecard");
            Phone.Menu("timecard");
            // The timecard's in-time must be the tail of the last-punch label.
            Assert.EndsWith(Phone.Text("tvInTime"), last);
        }

        [Fact]
        public void AJobIsChosenBeforePunchingAndTheAskedGeolocationIsSentWithThePunch()
        {
            // A second server starts for the globex company, with an empty redirect for it.
            var other = ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--Redirects:globex=" });
            other.StartAsync().Wait();
            try
            {
                UseServer(other.Urls.First());
                // Typing the company first makes SignIn see a non-empty company field. SignIn then
                // skips pointing the app back at the base server.
                Phone.Type("txtCompany", "globex");
                SignIn("boss", "boss1", "globex");
                Phone.SetLocation(34.02, -118.22);
                Phone.LongTap("btnClockInOut");
                // This company requires a job before punching.
                Assert.Equal("Job required", Phone.Dialog.Title);
                Phone.DialogButton("positive");

                Phone.Tap("btnSelectJobCodeTravelTime");
                Phone.DialogItem("Return run");
                Phone.LongTap("btnClockInOut");
                // The punch asks which of these two geolocations to use, and the choice finishes
                // the punch.
                Assert.Equal(new[] { "West Store", "Depot" }, Phone.Dialog.Items);
                Phone.DialogItem("Depot");
                Assert.Equal("Clock out", Phone.Text("btnClockInOut"));
                // The job button shows the chosen job's code in brackets before its name.
                Assert.Equal("[GR] Return run", Phone.Text("btnSelectJobCodeTravelTime"));
                var punch = other.Services.GetRequiredService<Store>().Clocks.Last(c => c.Emp == "2001");
                // The stored punch carries the chosen geolocation's id and the job code.
                Assert.Equal((8, "GR"), (punch.Geo, punch.Job));
            }
            finally
            {
                // The second server is disposed even when an assertion fails. Wait blocks because
                // this test method is synchronous.
                other.DisposeAsync().AsTask().Wait();
            }
        }

        [Fact]
        public void AUserWhoMustPunchWithAPhotoTakesItFirstAndThePunchCarriesIt()
        {
            SignIn("ben", "ben1");
            Phone.SetLocation(40.77, -73.95);
            Phone.LongTap("btnClockInOut");
            // For this user, the hold opens the camera instead of punching.
            Assert.NotNull(Shown<Camera2BasicFragment>());
            Phone.Tap("picture");
            Assert.NotNull(Shown<TravelTimeFragment>());
            // After the picture is taken, a second hold makes the punch.
            Phone.LongTap("btnClockInOut");
            Assert.Equal("Clock out", Phone.Text("btnClockInOut"));
            var pic = Data.Clocks.Last(c => c.Emp == "1003").Pic;
            // The stored punch has a picture, and its first two bytes are checked.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, pic.Take(2));
        }

        [Fact]
        public void AReminderSetAfterAPunchOrFromTheMenuNotifiesAndItsNotificationOpensThePunchScreen()
        {
            SignIn("manager", "manager1");
            Phone.Drawer("Settings");
            Phone.Check("switchPunchReminder", true);
            Phone.Drawer("Clock in / out");
            Phone.SetLocation(40.75, -73.99);
            Phone.LongTap("btnClockInOut");
            // With the switch on, a punch is followed by a choice of reminder intervals.
            Phone.DialogItem("15 minutes");
            Assert.Equal("The reminder has been set.", Phone.Snackbar);
            Phone.Menu("action_show_punch_reminder");
            Phone.DialogItem("Custom");
            // A custom reminder of 1 h 30 min is set through the reminder menu.
            Phone.DialogNumber("nupHours", 1);
            Phone.DialogNumber("nupMinutes", 30);
            Phone.DialogButton("positive");
            AssertShows("alarm in 539");

            Phone.Drawer("Settings");
            // This keeps the current activity, so the test can show that tapping the notification
            // opens a new one.
            var before = Phone.Activity;
            Phone.FireAlarm();
            AssertShows("notification 1337 \"SelmeVik\": It is time to punch.");
            Phone.TapNotification();
            Assert.NotSame(before, Phone.Activity);
            Assert.NotNull(Shown<TravelTimeFragment>());

            Phone.Drawer("Settings");
            // This arms an alarm directly on the app's thread through ConfigureAlarm, without the
            // menu.
            Phone.Run(() => new PunchReminderClockig(Phone.Activity).ConfigureAlarm(60000));
            Phone.FireAlarm();
            Phone.TapNotification();
            Assert.NotNull(Shown<TravelTimeFragment>());
        }

        [Fact]
        public void TheReminderSwitchIsKeptAndShowsTheReminderMenu()
        {
            SignIn("ana", "ana1");
            // The reminder menu is hidden until the switch is turned on.
            Assert.DoesNotContain("action_show_punch_reminder", Screen);
            Phone.Drawer("Settings");
            Phone.Check("switchPunchReminder", true);
            // The app restarts on the same preferences file, so the switch state must be read back
            // from it.
            Start();
            Phone.Drawer("Settings");
            AssertShows("switchPunchReminder Switch [x]");
            Phone.Drawer("Clock in / out");
            AssertShows("action_show_punch_reminder");
        }

        [Fact]
        public void ALastPunchMadeYesterdayIsLabelledYesterday()
        {
            // The lock guards the Store shared with the server's threads. An hour before today's
            // midnight is 11:00 PM yesterday.
            lock (Data)
                Data.Add(Data.Cos[0].Users.First(u => u.User == "ben"), Store.Now.Date.AddHours(-1), "T1", 0, null, null);
            SignIn("ben", "ben1");
            Assert.Equal("Last punch: Yesterday 11:00 PM", Phone.Text("lblLastPunchLogTravelTime"));
        }
    }
}
