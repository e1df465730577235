/*
 * Splash launcher that decides where the app starts. It copies the reminder flags from the intent
 * into Utilities, starts Insights and prepares the address of a self-hosted server. With a stored
 * handshake it authenticates and opens MainActivity on success. Without one, or when
 * authentication fails, it opens LogInActivity. Because NoHistory is set, the splash is not kept
 * on the back stack.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Xamarin;
using System.Threading.Tasks;
using Android.Content;
using Selmevik.WebClient;
using PelriTra;

namespace DaltaRex
{
	[Activity(Icon = "@drawable/ic_icon", MainLauncher=true, Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
	public class LoadingActivity : BaseActivity 

	{
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			Utilities.IsReminderEvent = Intent.GetBooleanExtra ("ReminderPunch", false);
			Utilities.IsReminderEventTravelTime = Intent.GetBooleanExtra ("ReminderPunchTravelTime", false);

			Insights.HasPendingCrashReport += (sender, isStartupCrash) =>
			{
				if (isStartupCrash)
				{
					// Pending reports from a crash at startup are purged, blocking until that
					// finishes, so they are not sent.
					Insights.PurgePendingCrashReports().Wait();
				}
			};

            if (!Insights.IsInitialized)
            {
				Insights.Initialize("YOUR_INSIGHTS_API_KEY", this);
            }

			if(_preference.GetBoolean("pref_key_is_self_hosted"))
			{
				string serverIP = _preference.GetString("pref_key_server_ip");

				if(string.IsNullOrEmpty(serverIP))
				{
					// With no saved address, the current Utilities.ServerIPAddress becomes the
					// saved one.
					serverIP = Utilities.ServerIPAddress;
					_preference.PutString("pref_key_server_ip", serverIP);
				}

				if(!serverIP.StartsWith("http", StringComparison.Ordinal))
				{
					serverIP = string.Format("https://{0}", serverIP);
				}

				Utilities.ServerIPAddress = serverIP;
			}
				
			string handShake = _preference.GetString("key_hand_shake");

			if (string.IsNullOrEmpty(handShake))
			{
				var intent = new Intent(this, typeof(LogInActivity));
				StartActivity(intent);
			}
			else
			{
				bool isAuthenticate = await isUserAutenticated(handShake);
				bool isOkRequest = Utilities.IsOkRequest;

				if(isAuthenticate)
				{
					string company = _preference.GetString("key_company");
					string userName = _preference.GetString("key_user_name");

					// The crash reports are tagged with the company and user name joined by an
					// underscore.
					Insights.Identify($"{company}_{userName}", null);

					Utilities.InvalidToken = false;
					StartActivity(typeof(MainActivity));
				}
				else
					StartActivity(typeof(LogInActivity));
			}
		}

		/// <summary>
		/// Any exception counts as not authenticated, so a network failure also sends the user to
		/// LogInActivity.
		/// </summary>
		async Task<bool> isUserAutenticated(string handShake)
		{
			try
			{
				return await MelroRia.Client.PostAutenticateAsync(GetDeviceID(), handShake);
			}
			catch (System.Exception ex)
			{
				return false;
			}
		}
	}
}
