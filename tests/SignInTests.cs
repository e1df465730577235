using System.Linq;
using Android.StandIn;
using DaltaRex;
using DaltaRex.Fragments;
using Xunit;

namespace Tests
{
    public class SignInTests : PhoneTestBase
    {
        [Fact]
        public void AFirstStartShowsTheLoginScreen()
        {
            Assert.IsType<LogInActivity>(Phone.Activity);
            // The company field starts empty, so nothing is filled in or restored from an earlier
            // login.
            Assert.Equal("", Phone.Text("txtCompany"));
        }

        [Fact]
        public void TheGearSavesTheSelfHostedServerAndTheAppUsesIt()
        {
            Phone.Tap("btnSettings");
            Phone.Check("pref_key_is_self_hosted", true);
            Phone.Type("pref_key_server_ip", Url);
            Phone.Back();
            // Start relaunches the app, so the checks that follow read the preferences back from
            // storage rather than from the screen just edited.
            Start();
            Phone.Tap("btnSettings");
            AssertShows("pref_key_is_self_hosted CheckBoxPreference [x]");
            AssertShows("pref_key_server_ip EditTextPreference \"" + Url + "\"");
            Phone.Back();
            // This sign-in reaches the main screen only if the app uses the server address saved
            // in settings.
            SignIn("manager", "manager1");
            Assert.IsType<MainActivity>(Phone.Activity);
        }

        [Fact]
        public void SigningInReachesTheMainScreenWithThatUsersDrawerItems()
        {
            SignIn("manager", "manager1");
            Assert.IsType<MainActivity>(Phone.Activity);
            AssertShows("\"Who is in\"");
            Phone.Drawer("Log off");
            SignIn("ben", "ben1");
            Assert.IsType<MainActivity>(Phone.Activity);
            // The first user's drawer shows "Who is in" and the second user's does not, so the
            // drawer is built for each login rather than kept from the previous one.
            Assert.DoesNotContain("\"Who is in\"", Screen);
            AssertShows("\"My timecard\"");
        }

        [Fact]
        public void AWrongPasswordAnUnknownUserAndAnEmptyFieldEachShowTheirMessage()
        {
            // Three failures follow: an empty password, a wrong password and a user the service
            // turns away. Each dialog is kept, and all but the last are dismissed with the
            // positive button so the next attempt starts from the login screen.
            SignIn("manager", "");
            var empty = Phone.Dialog;
            Phone.DialogButton("positive");
            SignIn("manager", "wrong");
            var wrong = Phone.Dialog;
            Phone.DialogButton("positive");
            SignIn("dana", "dana1");
            var inactive = Phone.Dialog;
            Assert.IsType<LogInActivity>(Phone.Activity);
            Assert.All(new[] { empty, wrong, inactive }, d => Assert.False(string.IsNullOrEmpty(d.Title) || string.IsNullOrEmpty(d.Message)));
            // Distinct over the three messages must leave three, so no two failures share a
            // message.
            Assert.Equal(3, new[] { empty.Message, wrong.Message, inactive.Message }.Distinct().Count());
        }

        [Fact]
        public void ARestartWithASavedLoginGoesStraightToTheMainScreen()
        {
            SignIn("ana", "ana1");
            // Start relaunches without logging off, so reaching MainActivity shows that the login
            // was saved.
            Start();
            Assert.IsType<MainActivity>(Phone.Activity);
        }

        [Fact]
        public void LogOffReturnsToTheLoginScreenAndForgetsTheLogin()
        {
            SignIn("ana", "ana1");
            Phone.Drawer("Log off");
            Assert.IsType<LogInActivity>(Phone.Activity);
            // The user name stays filled in after log-off, while the restart below lands on the
            // login screen: the name is kept but the login is not.
            Assert.Equal("ana", Phone.Text("txtUserName"));
            Start();
            Assert.IsType<LogInActivity>(Phone.Activity);
        }

        [Fact]
        public async System.Threading.Tasks.Task AnExpiredSessionAsksToSignInAgainAndALostServerShowsNoConnection()
        {
            SignIn("manager", "manager1");
            // The service restarts on the same address and knows no session any more.
            await server.DisposeAsync();
            server = StubServer.ServiceHost.Build(new[] { "--urls", Url });
            await server.StartAsync();
            Phone.Drawer("My timecard");
            var expired = Phone.Dialog;
            Assert.False(string.IsNullOrEmpty(expired.Title));
            Phone.DialogButton("positive");
            Assert.IsType<LogInActivity>(Phone.Activity);

            await server.DisposeAsync();
            // Port 0 makes the new service take some other free port, so the app's address at Url
            // now reaches nothing.
            server = StubServer.ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            SignIn("manager", "manager1");
            var offline = Phone.Dialog;
            // The no-connection message must differ from the expired-session one.
            Assert.NotEqual(expired.Message, offline.Message);
            Assert.False(string.IsNullOrEmpty(offline.Message));
        }
    }
}
