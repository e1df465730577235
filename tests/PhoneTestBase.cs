using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using Microsoft.AspNetCore.Builder;
using StubServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts the back-end stand-in on 127.0.0.1 and the app afresh at its launcher
    /// activity on the Android stand-in, with an empty preferences file, and drives it as a person
    /// would through the stand-in's touch screen.
    /// </summary>
    public abstract class PhoneTestBase : IAsyncLifetime
    {
        protected WebApplication server;
        protected string Url;

        public virtual async Task InitializeAsync()
        {
            server = ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            Url = server.Urls.First();
            Phone.PrefsFile = Path.Combine(Path.GetTempPath(), "daltarex-test-" + Guid.NewGuid() + ".json");
            Phone.SetLocation(40.7128, -74.0060);
            Start();
        }

        public virtual async Task DisposeAsync()
        {
            await server.DisposeAsync();
            File.Delete(Phone.PrefsFile);
        }

        protected static void Start() => Phone.Start(typeof(DaltaRex.LoadingActivity).Assembly);

        protected static string Screen => Phone.Describe();

        protected static T Shown<T>() => Phone.Fragments.OfType<T>().LastOrDefault();

        /// <summary>The gear on the login screen: self-hosted, at this test's server.</summary>
        protected void UseServer(string url)
        {
            Phone.Tap("btnSettings");
            Phone.Check("pref_key_is_self_hosted", true);
            Phone.Type("pref_key_server_ip", url);
            Phone.Back();
        }

        protected void SignIn(string user, string password, string company = "acme")
        {
            if (Phone.Activity is DaltaRex.LogInActivity && Phone.Text("txtCompany") == "")
                UseServer(Url);
            Phone.Type("txtCompany", company);
            Phone.Type("txtUserName", user);
            Phone.Type("txtPass", password);
            Phone.Tap("btnLogin");
        }

        protected static void AssertShows(string text) => Assert.Contains(text, Screen);

        /// <summary>The service stops, then a search for the text fails and its alert is closed.</summary>
        protected async Task SearchOffline(string text)
        {
            await server.StopAsync();
            Phone.Type("search_general", text);
            Phone.DialogButton("positive");
        }
    }
}
