using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.StandIn;
using DaltaRex;
using Selmevik.WebClient;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The single sign-on links (ec://sso/...), the scheduling hand-over and the login redirect.
    /// </summary>
    public class SsoTests : PhoneTestBase
    {
        /// <summary>
        /// This is the last link the app handed outside, or null if it has not opened one yet.
        /// </summary>
        static string Opened => Phone.OpenedOutside.LastOrDefault();

        static string StartHandOver()
        {
            Phone.OpenLink("ec://sso/start");
            // Group 1 is the 64-digit upper-case hex code, the form Convert.ToHexString gives for
            // a SHA-256 hash.
            return Regex.Match(Opened, "^ewfm://sso/request\\?code=([0-9A-F]{64})$").Groups[1].Value;
        }

        [Fact]
        public void TheStartLinkOpensTheSchedulingAppsRequestLinkWithTheCodesHash()
        {
            UseServer(Url);
            string hash = StartHandOver();
            string code = new ECPreference(Phone.Activity).GetString("key_sha");
            Assert.Matches("^[A-Za-z0-9_-]{43}$", code);
            // The link carries the hex SHA-256 of the stored code's UTF-8 bytes, never the code
            // itself, and the app stays on the login screen.
            Assert.Equal(hash, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))));
            Assert.IsType<LogInActivity>(Phone.Activity);
        }

        [Fact]
        public async Task ARequestLinkWhileSignedInOpensTheCompletedLinkAndWithoutATokenTheLoginScreen()
        {
            UseServer(Url);
            // While signed out, a request link cannot be answered, so the app shows the single
            // sign-on error on the login screen.
            Phone.OpenLink("ec://sso/request?code=ABC");
            Assert.IsType<LogInActivity>(Phone.Activity);
            AssertShows("Single sign-on failed");
            Phone.DialogButton("positive");

            SignIn("manager", "manager1");
            Phone.OpenLink("ec://sso/request?code=ABC");
            // While signed in, the app answers with a completed link that carries a request id and
            // its own server address.
            Assert.Matches("^ewfm://sso/completed\\?requestId=\\w+&serverUrl=" + Regex.Escape(Url) + "$", Opened);
            Assert.IsType<MainActivity>(Phone.Activity);

            await server.StopAsync();
            // With the service stopped, even a signed-in request fails and drops back to the login
            // screen.
            Phone.OpenLink("ec://sso/request?code=ABC");
            Assert.IsType<LogInActivity>(Phone.Activity);
            AssertShows("Single sign-on failed");
        }

        [Fact]
        public async Task ACompletedLinkSignsInWithTheStoredCodeAndAWrongRequestIdShowsTheSsoError()
        {
            SignIn("ana", "ana1");
            // The request link carries the hash from a fresh hand-over, so the completed link that
            // comes back belongs to the code now stored on the phone.
            Phone.OpenLink("ec://sso/request?code=" + StartHandOver());
            // Swapping the scheme plays the completed link back into this app, as the other app's
            // reply would.
            string completed = Opened.Replace("ewfm://", "ec://");
            Phone.Drawer("Log off");
            // After log-off, the completed link alone signs in, and the restart shows that this
            // login is saved like a normal one.
            Phone.OpenLink(completed);
            Assert.IsType<MainActivity>(Phone.Activity);
            Start();
            Assert.IsType<MainActivity>(Phone.Activity);

            Phone.Drawer("Log off");
            // A second use of the same completed link fails and shows the error.
            Phone.OpenLink(completed);
            Assert.IsType<LogInActivity>(Phone.Activity);
            AssertShows("Single sign-on failed");

            // The code goes only to the app's own server, and a failed sign-in shows the error.
            Phone.DialogButton("positive");
            using (var other = new FakeService())
            {
                // other.Requests is read before the using block disposes the fake service, and the
                // error must still show after the block.
                Phone.OpenLink(completed.Replace(Url, other.Url));
                Assert.Empty(other.Requests);
            }
            AssertShows("Single sign-on failed");
            Phone.DialogButton("positive");
            await server.StopAsync();
            Phone.OpenLink(completed);
            Assert.IsType<LogInActivity>(Phone.Activity);
            AssertShows("Single sign-on failed");
        }

        [Fact]
        public async Task TheSsoLoginGetsAVerificationCodeWithReservedCharactersIntact()
        {
            SignIn("manager", "manager1");
            // The code holds +, &, =, #, a space, % and a non-ASCII character, all of which change
            // meaning in a query string unless encoded.
            string code = "a+b&c=d#e %\u00ff";
            var token = await MelroRia.Client.GetAutenticationTokenForEWFM(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code))));
            // The hash is registered first and the code is sent second, so a non-null app token
            // shows that the code arrived as the hash expects.
            Assert.NotNull(await MelroRia.Client.GetAppTokenForMe(token.RequestId, code, token.ServerUrl + "/api/sso/login?", "phone-1"));
        }

        [Fact]
        public void TheSchedulingDrawerItemStartsTheHandOver()
        {
            SignIn("manager", "manager1");
            Phone.Drawer("Scheduling");
            Assert.Matches("^ewfm://sso/request\\?code=[0-9A-F]{64}$", Opened);
            Assert.IsType<MainActivity>(Phone.Activity);
        }

        [Fact]
        public async Task ACompanyOnAnotherServerSignsInThereAndTheAppKeepsUsingIt()
        {
            // Both services take free ports through port 0. The first has an empty redirect for
            // the company, and the front one redirects the company to the first one's address,
            // read back from Urls.
            await using var other = ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--Redirects:globex=" });
            await other.StartAsync();
            await using var first = ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--Redirects:globex=" + other.Urls.First() });
            await first.StartAsync();
            UseServer(first.Urls.First());
            Phone.Type("txtCompany", "globex");
            SignIn("boss", "boss1", "globex");
            Assert.IsType<MainActivity>(Phone.Activity);
            // A user on the redirected server gets no Scheduling item, and the restart still
            // reaches the main screen, so the app keeps the redirected server.
            Assert.DoesNotContain("\"Scheduling\"", Screen);
            Start();
            Assert.IsType<MainActivity>(Phone.Activity);
        }
    }
}
