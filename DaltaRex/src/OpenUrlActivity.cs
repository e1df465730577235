using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Widget;
using PelriTra;
using Selmevik.WebClient;
using Android.Support.V4.Content;
using Newtonsoft.Json;
using System.IO;
using Android.Support.V4.App;

namespace DaltaRex
{
    /// <summary>
    /// Only VIEW intents for scheme ec and host sso reach this activity, including links opened
    /// from a browser.
    /// </summary>
    [Activity(Label = "SelmeVik")]
    [IntentFilter(new[] { "android.intent.action.VIEW" }, DataScheme = "ec" , DataHost = "sso", Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" })]
    public class OpenUrlActivity : Activity
    {
        // /start finishes this activity, so a later /completed link arrives in another instance
        // and can read the verifier only through these preferences.
        private ECPreference _preference;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _preference = new ECPreference(this);
            OpenUrlAction(Intent.Data.ToString());
        }

        // Returns false only for a null or empty URL; any other URL returns true, even when no
        // branch matches, and the network branches return before their background work ends.
        private bool OpenUrlAction(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            string query = string.Empty;
            string path = string.Empty;

            Uri uri;
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                query = uri.Query;
                path = uri.LocalPath;
            }

            if (path == "/request" && !string.IsNullOrEmpty(query))
            {
                // "?code=abc" becomes "abc"; any other parameters would stay attached to the code.
                string code = query.Replace("?code=", "");
                
                Task.Run(async () =>
                {
                    SsoToken ssoToken = null;
                    try
                    {
                        ssoToken = await MelroRia.Client.GetAutenticationTokenForEWFM(code);
                    }
                    catch (System.Exception e)
                    {
                        // a failed request shows the login view below
                    }
                    // A thrown request leaves the token null, so both kinds of failure lead to the
                    // login view.
                    if (ssoToken != null)
                    {
                        RunOnUiThread(() =>
                        {
                            try
                            {
                                OpenUrl("ewfm://sso/completed?requestId=" + ssoToken.RequestId + "&serverUrl=" + ssoToken.ServerUrl);
                                Finish();
                            }
                            catch (System.Exception e)
                            {
                                
                            }
                        });
                    }
                    else
                    {
                        ShowLoginView();
                    }
                });
            }
            else if (path == "/start")
            {
                string code = GenerateVerificationCode();
                string sha = GenerateHash(code);

                // Arguments are data then key; only the raw code is stored, and only its hash
                // leaves in the link below.
                SetString(code, "key_sha");
                OpenUrl("ewfm://sso/request?code=" + sha);
                Finish();
            }
            else if (path == "/completed" && !string.IsNullOrEmpty(query))
            {
                query = WebUtility.UrlDecode(query);
                string[] strings = query.Replace("?requestId=", "").Split(new[] { "&serverUrl=" }, StringSplitOptions.None);
                string requestId = strings[0];
                string requestUrl = strings.Length > 1 ? strings[1] : null;
                string code = GetString("key_sha");

                Task.Run(async () =>
                {
                	try
                	{
						// A null or foreign server URL makes IsAppServer false, so no call is made
						// and the login view opens; otherwise the request ID, the stored verifier,
						// the server's /api/sso/login? address and the device ID are sent.
						UserInfo user = IsAppServer(requestUrl) ? await MelroRia.Client.GetAppTokenForMe(requestId, code, requestUrl + "/api/sso/login?", GetDeviceID()) : null;

						if (user != null)
						{
							RunOnUiThread(() =>
							{
								try
								{
									Utilities.InvalidToken = false;
									SetString(Utilities.HandShake, "key_hand_shake");
									SetString(user.CompanyID, "key_company");
									// The user name is stored after
									// Utilities.ReplaceLastOccurrence is asked to replace the
									// company ID in it with an empty string.
									SetString(Utilities.ReplaceLastOccurrence(user.UserName, user.CompanyID, string.Empty), "key_user_name");

									StartActivity(typeof(MainActivity));
									Finish();
								}
								catch (Exception e)
								{
                                   // ignore
								}
							});
						}
						else
						{
							ShowLoginView();
						}
                    }
                    catch (Exception e){
                        ShowLoginView();
                    }; 
                });
            }

            return true;
        } 

        private void ShowLoginView()
        {
            RunOnUiThread(() =>
            {
                try
                {
                    Intent intent = new Intent(this, typeof(LogInActivity));
                    intent.PutExtra("ssoParams", "showSsoError");
                    this.StartActivity(intent);
                    Finish();
                }
                catch (System.Exception e)
                {

                }
            });
        }

        // The verifier code goes only to the server the app signs in to.
        private bool IsAppServer(string url)
        {
            Uri server;
            return Uri.TryCreate(url, UriKind.Absolute, out server) && Uri.Compare(server, new Uri(Utilities.ServerIPAddress), UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void SetString(string data, string IdPref)
        {
            
            _preference.PutString(IdPref, data);
        }

        private string GetString(string IdPref)
        {
            return _preference.GetString(IdPref);
        }

        private string GetDeviceID()
        {
            TelephonyManager manager = (TelephonyManager)GetSystemService(TelephonyService);
            string deviceId = manager.DeviceId;

            // Falls back to the Settings.Secure Android ID when the telephony ID is null or empty.
            if (string.IsNullOrEmpty(deviceId))
            {
                return Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }

            return deviceId;
        }

        private void OpenUrl(string uri)
        {
            Android.Net.Uri url = Android.Net.Uri.Parse(uri);
            Intent intent = new Intent(Intent.ActionView, url);
            intent.SetFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }

        private string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        private string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }

        private string GenerateVerificationCode()
        {
            RNGCryptoServiceProvider rngCryptoServiceProvider = new RNGCryptoServiceProvider();

            byte[] randomBytes = new byte[32];
            rngCryptoServiceProvider.GetBytes(randomBytes);

            // 32 bytes give 44 Base64 characters ending in one "=", trimmed to 43; "+" and "/"
            // become "-" and "_" for URL-safe Base64.
            return Convert.ToBase64String(randomBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private string GenerateHash(string value)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                byte[] hash = sha256.ComputeHash(bytes);

                // A SHA-256 digest is 32 bytes, so the result is 64 uppercase hex characters.
                return ConvertByteToHex(hash);
            }
        }

        private string ConvertByteToHex(byte[] bytes)
        {
            char[] c = new char[bytes.Length * 2];

            int b;

            for (var i = 0; i < bytes.Length; i++)
            {
                b = bytes[i] >> 4;
                // Branch-free nibble to hex: (b - 10) >> 31 is -1 for b under 10 and 0 otherwise,
                // so & -7 subtracts 7 only for digits. Example: b = 3 gives 55 + 3 - 7 = 51, '3';
                // b = 12 gives 55 + 12 = 67, 'C'.
                c[i * 2] = (char)(55 + b + (((b - 10) >> 31) & -7));
                b = bytes[i] & 0xF;
                c[i * 2 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));
            }

            return new string(c);
        }
    }
}
