/*
 * Signs a user in with company, user name and password, then opens the main activity. OnCreate
 * restores the saved company and user name and focuses the first empty field. The sign-in handler
 * validates the form, disables input while authentication is awaited, and on success saves the
 * company, user name and handshake before finishing. On failure it chooses an alert by the login
 * error type first, then by network or offline state, and falls back to invalid credentials.
 * Closing the settings panel with Back applies a saved self-hosted server address.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using DaltaRex.Fragments;
using PelriTra;
using Android.Content.PM;
using Android.Graphics;
using Selmevik.WebClient;
using Xamarin;
using System.Security;
using Java.Security;
using System.Security.Cryptography.X509Certificates;


namespace DaltaRex
{
	[Activity (Icon = "@drawable/ic_icon", NoHistory = false)]
	public class LogInActivity : BaseActivity
	{
		EditText tbCompany, tbUsername, tbPass;
		Button btnSignIn;
		View settingsWraper;
		View logInLayout;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.activity_login);
			Title = GetString (Resource.String.login_title);
			settingsWraper = FindViewById (Resource.Id.frmSettings);
			// These locals are reused by the sign-in handler, which overwrites them with the typed
			// values.
			var company = _preference.GetString (DataStorageKeys.KEY_COMPANY);
			var userName = _preference.GetString (DataStorageKeys.KEY_USER_NAME);
			tbCompany = FindViewById<EditText> (Resource.Id.txtCompany);
			tbUsername = FindViewById<EditText> (Resource.Id.txtUserName);
			tbPass = FindViewById<EditText> (Resource.Id.txtPass);
			btnSignIn = FindViewById<Button> (Resource.Id.btnLogin);
			pnlLoading = FindViewById<View> (Resource.Id.pnlLoading);
			logInLayout = FindViewById (Resource.Id.loginLayout);
			logInLayout.Click += LogInLayout_Click;

			var imageButton = FindViewById<ImageButton>(Resource.Id.btnSettings);
			imageButton.Click += Btnsetting_Click;

			tbCompany.Text = !string.IsNullOrEmpty (company) ? company : String.Empty;
			tbUsername.Text = !string.IsNullOrEmpty (userName) ? userName : String.Empty;

			// Focus goes to the first empty field, or to the password when both saved values are
			// present.
			if (String.IsNullOrEmpty (tbCompany.Text)) {
				tbCompany.RequestFocus ();
			} else if (String.IsNullOrEmpty (tbUsername.Text)) {
				tbUsername.RequestFocus ();
			} else {
				tbPass.RequestFocus ();
			}

			// A company hosted on another server is signed in there; the app keeps using that server.
			MelroRia.Client.NewServerFound = url => {
				// OnBackPressed reads both values back when the settings panel closes.
				_preference.PutBoolean (DataStorageKeys.PREF_KEY_IS_SELF_HOSTED, true);
				_preference.PutString (DataStorageKeys.PREF_KEY_SERVER_IP, url);
			};

			btnSignIn.Click += async (object sender, EventArgs e) => {
				try {
					if (IsValidForm ()) {
						company = tbCompany.Text;
						userName = tbUsername.Text;
						var pass = tbPass.Text;
						// Input is disabled and loading shown for the request. isUserAutenticated
						// turns any exception into false, so input is always re-enabled after the
						// await.
						SetEnableState (false);
						var authenticated = await isUserAutenticated (company, userName, pass);
						SetEnableState (true);

						//if user data is correct
						if (authenticated) {
							// Identifies the user by company and user name joined with an
							// underscore; for example, "c1" and "u1" give "c1_u1".
							Insights.Identify (string.Format ("{0}_{1}", company, userName), null);

							Utilities.InvalidToken = false;
							_preference.PutString (DataStorageKeys.KEY_COMPANY, company);
							_preference.PutString (DataStorageKeys.KEY_USER_NAME, userName);
							// The handshake is copied from Utilities. Finish removes this
							// activity, so Back from the main activity does not return here.
							_preference.PutString (DataStorageKeys.HandShake, Utilities.HandShake);

							StartActivity (typeof(MainActivity));
							Finish ();
						} else {
							// A specific login error takes priority over the network checks, and
							// each branch returns after queuing one alert.
							if (Utilities.LoginErrorType != ENLoginError.none) {
								RunOnUiThread (() => {
									// GetTitleError is called twice with the same value, and both
									// calls give the same pair.
									var title = GetTitleError (Utilities.LoginErrorType) [0];
									var msg = GetTitleError (Utilities.LoginErrorType) [1];
									ShowAlert (title, msg);
								});
								return;
							}

							if (Utilities.NetworkFailure || Utilities.OfflineMode) {
								RunOnUiThread (() => ShowAlert (GetString (Resource.String.loginofflinetitle), GetString (Resource.String.loginoffline)));
								return;
							}

							RunOnUiThread (() => ShowAlert (GetString (Resource.String.invalid_credentials), GetString (Resource.String.invalid_credentials_ask)));

							return;
						}
					} else {
						RunOnUiThread (() => ShowAlert (GetString (Resource.String.loginerror), GetString (Resource.String.loginerroRequired)));

					}
				} catch (Exception ex) {
					System.ECExceptionManager.ECPrintException (ex, this);
				}
			};

			string version = this.ApplicationContext.PackageManager.GetPackageInfo (this.ApplicationContext.PackageName, (PackageInfoFlags)0).VersionName;
			TextView lblVersion = FindViewById<TextView> (Resource.Id.lblVersion);
			lblVersion.Text = string.Format ("Version {0}", version);
			// Tapping the version label shows the value from GetDeviceID.
			lblVersion.Click += LblVersion_Click;

			TextView lblHelp = FindViewById<TextView> (Resource.Id.help_link);
			lblHelp.Click += LblHelp_Click;

			tbCompany.EditorAction += OnKeyEnter;
			tbUsername.EditorAction += OnKeyEnter;
			tbPass.EditorAction += OnKeyEnter;

			// A missing extra becomes "-", so the comparison never sees null; only the exact value
			// showSsoError opens the SSO error alert.
			if ((Intent.GetStringExtra ("ssoParams") ?? "-") == "showSsoError")
				ShowAlert (GetString (Resource.String.invalid_credentials), GetString (Resource.String.sso_error_message));
		}

		/// <summary>
		/// Returns { title, message } for a login error. Every code Utilities.GetLoginErrorType gives
		/// has a case; only none gives two nulls.
		/// </summary>
		string[] GetTitleError(ENLoginError loginErrorType){
			var data = new string[2];
			// Grouped codes share one title and message; for example, user_inactive and
			// invalid_imei both give the access-denied texts.
			switch (loginErrorType) {
			case ENLoginError.user_not_exist:
			case ENLoginError.invalid_credentials:
				data [0] = GetString (Resource.String.invalid_credentials);
				data [1] = GetString (Resource.String.invalid_credentials_ask);
				break;
			case ENLoginError.user_is_not_employee:
			case ENLoginError.invalid_permissions:
				data [0] = GetString (Resource.String.login_error_title_user_cant_use_ec_mobile);	
				data [1] = GetString (Resource.String.login_error_message_user_cant_use_ec_mobile);
				break;
			case ENLoginError.unauthorized:
			case ENLoginError.user_not_confirmed:
			case ENLoginError.user_inactive:
			case ENLoginError.invalid_imei:
				data [0] = GetString (Resource.String.login_error_title_access_denied);
				data [1] = GetString (Resource.String.login_error_message_access_denied);
				break;
			}
			return data;
		}

		private void LblHelp_Click (object sender, EventArgs e)
		{
			OpenUrl ("https://selmevik.com/mobile-help.html");
		}

		void LblVersion_Click (object sender, EventArgs e)
		{
			ShowMessage ("Device IMEI", GetDeviceID ());
		}

		private void OnKeyEnter (object sender, TextView.EditorActionEventArgs e)
		{
			if(e == null || e.Event == null || btnSignIn == null)
				return;

			// Only an action that carries a key event with the Enter code triggers sign-in; other
			// keys are left unhandled.
			if (e.Event.KeyCode == Keycode.Enter) {
				btnSignIn.PerformClick ();
			} else {
				e.Handled = false;
			}
		}

		async Task<bool> isUserAutenticated (string company, string userName, string pass)
		{
			try {
				// Any exception, including a network failure, reads as a failed login; the caller
				// then uses Utilities flags to tell the failure kinds apart.
				return await MelroRia.Client.PostAutenticateAsync (company, userName, pass, GetDeviceID ());
			} catch (Exception) {
				return false;
			}
		}

		void LogInLayout_Click (object sender, EventArgs e)
		{
			HideKeyBoard ();
		}

		void Btnsetting_Click (object sender, EventArgs e)
		{
			ShowOptions ();
		}

		void ShowOptions ()
		{
			// The panel is shown over the login form, and OnBackPressed hides it again.
			settingsWraper.Visibility = ViewStates.Visible;
			ShowFragment(Resource.Id.frmSettings, new SettingsFragment());
		}

		void SetEnableState (bool enable)
		{
			btnSignIn.Enabled = enable;
			tbCompany.Enabled = enable;
			tbPass.Enabled = enable;
			tbUsername.Enabled = enable;

			ShowLoading (!enable);
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			ShowOptions ();
			// Returning false means no options menu is shown; the menu key opens settings instead.
			return false;
		}

		bool IsValidForm ()
		{
			// All three fields must be non-empty, and a field holding only whitespace passes.
			if (String.IsNullOrEmpty (tbCompany.Text) ||
			    String.IsNullOrEmpty (tbUsername.Text) ||
			    String.IsNullOrEmpty (tbPass.Text)) {
				return false;
			}
			return true;
		}

		public override void OnBackPressed ()
		{
			// Back first closes the settings panel instead of leaving the activity.
			if (settingsWraper.Visibility == ViewStates.Visible) {
				settingsWraper.Visibility = ViewStates.Gone;
				if (_preference.GetBoolean (DataStorageKeys.PREF_KEY_IS_SELF_HOSTED)){
					var serverIp = _preference.GetString(DataStorageKeys.PREF_KEY_SERVER_IP);
					// When self-hosting is on but no address is saved, the current server address
					// is saved so the two agree.
					if(string.IsNullOrEmpty(serverIp)) {
						serverIp = Utilities.ServerIPAddress;
						_preference.PutString(DataStorageKeys.PREF_KEY_SERVER_IP, serverIp);
					}
					Utilities.ServerIPAddress = serverIp.StartsWith("http", StringComparison.Ordinal) ? serverIp : string.Format("https://{0}", serverIp);
				}
			} else {
				base.OnBackPressed ();
			}
		}

		private void ShowAlert (string title, string body)
		{
			// The Ok handler is empty because the dialog closes by itself when the button is
			// pressed.
			new AlertDialog.Builder (this)
				.SetTitle (title)
				.SetMessage (body)
				.SetPositiveButton ("Ok", (senderp, ep) => {

				})
				.Create ()
				.Show ();
		}
	}
}
