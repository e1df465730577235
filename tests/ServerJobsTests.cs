/*
 * Calls the client library directly against a local server, with no phone screens. MelroRia.Client
 * is a single shared instance, and the library keeps its server address, login result and flags in
 * static members such as Utilities.ServerIPAddress and Globals.LoggedInUserData. Each sign-in
 * therefore replaces the state the previous one set. InitializeAsync must run first to point the
 * library at the new server and give it a listener that drops reported exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using PelriTra;
using PelriTra.Constants;
using Selmevik.WebClient;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs done through the library's web client against the back-end stand-in (stubs/Server),
    /// started in this process on a free 127.0.0.1 port.
    /// </summary>
    public class ServerJobsTests : IAsyncLifetime
    {
        class Listener : IExceptionListener
        {
            /// <summary>
            /// Exceptions reported through this listener are dropped, so the tests check results
            /// and flags instead.
            /// </summary>
            public void ExceptionRecived(Exception exception) { }
        }

        WebApplication app;
        /// <summary>
        /// This is the library's shared client, so login state carries across calls within a test.
        /// </summary>
        MelroRia client = MelroRia.Client;

        static async Task<WebApplication> Start(params string[] args)
        {
            // Port 0 makes the server take a free port. Extra arguments are appended after the URL
            // setting.
            var server = ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(args).ToArray());
            await server.StartAsync();
            return server;
        }

        public async Task InitializeAsync()
        {
            app = await Start();
            // The library sends its requests to this address.
            Utilities.ServerIPAddress = app.Urls.First();
            client.SetExceptionListener(new Listener());
        }

        public async Task DisposeAsync()
        {
            await app.DisposeAsync();
        }

        Task<bool> SignIn(string user, string password, string company = "acme")
        {
            // "phone-1" is passed as the device id on every sign-in.
            return client.PostAutenticateAsync(company, user, password, "phone-1");
        }

        [Fact]
        public async Task SignInThenWrongPassword()
        {
            Assert.True(await SignIn("manager", "manager1"));
            Assert.True(Globals.LoggedInUserData.IsAdmin);
            Assert.True(Utilities.HasPermition(PrivilegeTypeEnum.ViewWhosIn) && Utilities.JobTrackingByProject && Utilities.HasEWFM);
            // Signing in again with the handshake from the first login succeeds.
            Assert.True(await client.PostAutenticateAsync("phone-1", Utilities.HandShake));

            Assert.False(await SignIn("manager", "wrong"));
            // A failed sign-in returns false, and the reason is read from
            // Utilities.LoginErrorType.
            Assert.Equal(ENLoginError.invalid_credentials, Utilities.LoginErrorType);
            Assert.False(await SignIn("dana", "dana1"));
            Assert.Equal(ENLoginError.user_inactive, Utilities.LoginErrorType);
        }

        [Fact]
        public async Task CompanyHostedElsewhereSignsInThere()
        {
            await using var other = await Start("--Redirects:globex=");
            // The first server redirects globex to the second one.
            await using var first = await Start("--Redirects:globex=" + other.Urls.First());
            Utilities.ServerIPAddress = first.Urls.First();
            Assert.True(await SignIn("eve", "eve1", "globex"));
            // After signing in, the library's address points at the server the company was
            // redirected to.
            Assert.Equal(other.Urls.First(), Utilities.ServerIPAddress);
            Assert.Equal("2002", Globals.LoggedInUserData.EmployeeID);
        }

        [Fact]
        public async Task PunchThenWhoIsIn()
        {
            Assert.True(await SignIn("ben", "ben1"));
            // A punch outside the allowed area returns null and sets PunchOutOfRange, and the user
            // is still not clocked in.
            Assert.Null(await client.PostSendPunchAsync(new Punch { Latitude = 41, Longitude = -73 }));
            Assert.True(Utilities.PunchOutOfRange);
            Assert.False((await client.GetClockInOutInitalInfoAsync()).IsIn);

            // A punch inside the area returns a log time and clocks the user in.
            var done = await client.PostSendPunchAsync(new Punch { Latitude = 40.7701, Longitude = -73.9501, JobCode = "J200", ProjectId = 2, Address = "8 Dock Rd" });
            Assert.True(done.LogTime > 0);
            Assert.True((await client.GetClockInOutInitalInfoAsync()).IsIn);

            Assert.True(await SignIn("manager", "manager1"));
            var ben = Assert.Single(await client.GetEmployeesInAsync("Ben", 1, 10));
            // The status is a resource key, not translated text.
            Assert.StartsWith("UIMessages.Who_Is_In_State_Working", ben.Status);
            Assert.Equal("J200", ben.JobCode);
        }

        [Fact]
        public async Task TimecardStatusChange()
        {
            Assert.True(await SignIn("manager", "manager1"));
            var controller = new TimecardController(ENUserRole.Admin, -1, "1002");
            // The controller loads the timecard, which is Pending and has shifts.
            Assert.True(await controller.UpdateTimecard());
            Assert.Equal(ENTimecardStatus.Pending, controller.timecard.EnumTimercadStatus);
            Assert.NotEmpty(controller.timecard.Shifts);

            Assert.True(await controller.ChangeTimecardStatus((int)ENTimecardStatus.ApprovedByManager, "ok"));
            Assert.Equal(ENTimecardStatus.ApprovedByManager, controller.timecard.EnumTimercadStatus);
            Assert.Equal(3, (await client.GetTimeCarTotalsdAsync(-1, "1002")).Status); // the totals' code for approved
        }

        [Fact]
        public async Task AbsenceRequestThenApproval()
        {
            Assert.True(await SignIn("ana", "ana1"));
            var vacation = (await client.GetPtoAbsenceTypesAsync()).Single(t => t.AbsenceTypeName == "Vacation");
            var day = DateTime.Today.AddDays(14);
            var request = new AbsencesRequest { Type = vacation.AbsenceTypeID, TotalHours = 8, Note = "Dentist" };
            // This is a one-day range of 8 h on a day two weeks ahead.
            Assert.True(await client.PostCreatedAbsenceRequestAsync(request, new List<TimeRange> { new TimeRange { StartDate = day, EndDate = day } }));

            Assert.True(await SignIn("manager", "manager1"));
            var waiting = (await client.GetAbsencesRequestsListAsync(null, "Ana", 1, 20)).Single(r => r.Reason == "Dentist");
            Assert.True(await client.PostAbsencesRequestsApproveAsync(new AbsenceStatusVM { IDs = waiting.ID, AbsenceIds = waiting.AbsenceIds, IsApproved = true }));

            Assert.True(await SignIn("ana", "ana1"));
            Assert.Equal("Approved", (await client.GetPtoHistoryAsync()).Single(r => r.Note == "Dentist").Status);
            // After approval, Vacation has 8 hours fewer than before the request.
            Assert.Equal(vacation.HoursAvailable - 8, (await client.GetPtoAbsenceTypesAsync()).Single(t => t.AbsenceTypeID == vacation.AbsenceTypeID).HoursAvailable);
        }
    }
}
