/*
 * Provides activity-wide helpers: support toolbar wiring, error dialogs, snackbars, fragment
 * swapping, a loading overlay and GPS lookups. Error handling converges here:
 * ShowMessageByErrorType picks a dialog by error type, and every dialog helper ends in the
 * nine-argument ShowMessage, which builds and shows an AlertDialog. Location state lives in the
 * geolocator field and five coordinate fields. Both GetPositionAsync and the PositionChanged
 * handler attached by SetupGeoLocation write those fields. ShowLoading needs pnlLoading assigned
 * first, while drawerLayout may stay null.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Preferences;

using Xamarin.Geolocation; 

using System.Threading;
using System.Threading.Tasks;
using Android.Support.V4.App;
using System.Collections.Generic;

using Android.Locations;
using System.Linq;

using Android.Support.V7.App;

using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Telephony;

namespace DaltaRex
{
	[Activity (Label = "BaseActivity")]			
	public class BaseActivity : AppCompatActivity
	{
		/// <summary>
		/// Eight-digit ARGB hex strings parsed by GetIntByHex; ShowMessageSnackbar defaults to BLUE
		/// and ShowMessageSnackbarError passes RED.
		/// </summary>
		const string RED = "fff44336";
		const string GREEN = "ff4caf50";
		const string BLUE = "ff2195f3";
		const string ORANGE = "ffffc107";

		/// <summary>
		/// Mirrors the argument of the last ShowLoading call and is written on the UI thread.
		/// </summary>
		public bool isLoading { get; set; }
		/// <summary>
		/// Overlay toggled by ShowLoading, which dereferences it without a null check, so it must
		/// be assigned before the first ShowLoading call.
		/// </summary>
		public View pnlLoading { get; set; }

		/// <summary>
		/// Root of the view tree that ShowLoading disables while loading; when null,
		/// enableDisableView returns at once.
		/// </summary>
		public DrawerLayout drawerLayout;
		protected Android.Support.V7.Widget.Toolbar toolbar;
		/// <summary>
		/// A null value keeps the stored toolbar but still re-registers it as the support action
		/// bar if one exists; a non-null value replaces and registers it.
		/// </summary>
		public Android.Support.V7.Widget.Toolbar MainToobar
		{
			get { return toolbar; }
			set 
			{
				if (value != null)
				{
					toolbar = value;
				}

				if (toolbar != null)
				{
				    SetSupportActionBar (toolbar);
				}
			}
		}

		public ECPreference _preference;

		/// <summary>
		/// Runs at construction, before Android attaches a context, so it only builds the
		/// preference wrapper and registers a new exception listener with the web client for each
		/// activity instance.
		/// </summary>
		public BaseActivity()
		{
			_preference = new ECPreference (this);
			Selmevik.WebClient.MelroRia.Client.SetExceptionListener (new ECExceptionListener ());
		}

		/// <summary>
		/// The toolbar's Home item behaves like Back; the base handler still runs and its result is
		/// returned.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				OnBackPressed ();
			}
			return base.OnOptionsItemSelected(item);
		}

		// ********************************** error form ********************************** 
		public virtual void ShowMessageByErrorType(PelriTra.ErrorTypes errorType)
		{
			// Only SessionExpired, OfflineMode and NetworkError show a dialog; any other error
			// type is ignored here.
			switch (errorType)
			{
				case PelriTra.ErrorTypes.SessionExpired:
					SessionExpired ();
					break;

				case PelriTra.ErrorTypes.OfflineMode:
				case PelriTra.ErrorTypes.NetworkError:
					ShowNoConnectDialog ();
					break;
			}
		}

		public virtual void ShowNoConnectDialog()
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}

			this.ShowMessage (Resource.String.unknow_network_title, Resource.String.no_connections);
		}

		public virtual void GeneralErrorMessage(){
			if (this == null || this.IsFinishing)
			{
				return;
			}

			this.ShowMessage (Resource.String.general_information, Resource.String.general_message);
		}

		public virtual void SessionExpired()
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}

			// OK restarts the app; a Cancel button also appears, because the six-argument
			// ShowMessage overload fills in the cancel text, and it only dismisses.
			this.ShowMessage (Resource.String.session_expire_title, Resource.String.session_expire_message, Resource.String.ok, (o, e) =>
				{
					RestartApp ();
				});
		}

		/// <summary>
		/// Sends the task to the back, removes the stored HandShake entry, then launches
		/// LoadingActivity with NewTask and ClearTask, which finishes every activity in the old
		/// task, this one included.
		/// </summary>
		public void RestartApp()
		{
			this.MoveTaskToBack (true);
			_preference.Remove (PelriTra.DataStorageKeys.HandShake);

			var intent = new Intent (this, typeof(LoadingActivity));
			intent.AddFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.ClearTop);
			intent.SetFlags (ActivityFlags.ClearTop|ActivityFlags.NewTask|ActivityFlags.ClearTask);
			this.StartActivity (intent);
		}

		public virtual void ShowLocationDisabledMessage()
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}

			// A null yesText gives OK, which opens the system location settings; Cancel is added
			// by the six-argument overload.
			ShowMessage (Resource.String.service_location_title, Resource.String.service_location_message, null, (o, e) => 
				{
					StartActivity (new Intent (global::Android.Provider.Settings.ActionLocationSourceSettings));
				});
		}

		public virtual void ShowDeveloperModeDialog()
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}

			ShowMessage (Resource.String.mock_location_title, Resource.String.mock_location_message, null, (o, e) =>
				{
					StartActivity (new Intent (Android.Provider.Settings.ActionApplicationDevelopmentSettings));
				});
		}

		// ********************************** GPS Location ********************************** 
		public bool IsMockLocationEnable ()
		{
			// If mock locations are detected, this shows the developer-settings dialog and returns
			// true. Otherwise it resets GPS state, makes sure a geolocator exists and returns
			// false, so both outcomes have side effects.
			if (this.CheckMockLocationsEnabled ())
			{
				ShowDeveloperModeDialog ();
				return true;
			}
			else 
			{
				ResetLocationServices ();
				SetupGeoLocation ();
				return false;
			}
		}
		/// <summary>
		/// Because of the &amp;&amp; order, the package scan runs before the setting is read, and
		/// only below API 23.
		/// </summary>
		public bool CheckMockLocationsEnabled()
		{
			// Always false from API 23 (M) onward; before it, true when the AllowMockLocation setting
			// is 1 and an installed app requests the mock location permission.
			return Build.VERSION.SdkInt < BuildVersionCodes.M &&
				(areThereMockPermissionApps () &&
				 Android.Provider.Settings.Secure.GetInt (this.ContentResolver, Android.Provider.Settings.Secure.AllowMockLocation) == 1);
		}
		/// <summary>
		/// Walks every installed application's requested permissions and returns true when at least
		/// one requests ACCESS_MOCK_LOCATION; a package whose info cannot be read is skipped by the
		/// empty catch.
		/// </summary>
		public bool areThereMockPermissionApps()
		{
			int count = 0; 

			var pm = this.PackageManager;          
			var packages = pm.GetInstalledApplications (PackageInfoFlags.MetaData);

			foreach(var applicationInfo in packages)
			{
				try 
				{                   
					var packageInfo = pm.GetPackageInfo (applicationInfo.PackageName, PackageInfoFlags.Permissions);

					// Get Permissions
					var requestedPermissions = packageInfo.RequestedPermissions;

					if (requestedPermissions != null)
					{
						for (int i = 0; i < requestedPermissions.Count; i++)
						{
							if (requestedPermissions [i] == "android.permission.ACCESS_MOCK_LOCATION")
							{
								// The scan continues past the first match; only count > 0 decides
								// the result.
								count++;                                 
							}
						} 
					} 
				}
				catch 
				{
					
				}
			}

			if (count > 0)
			{
				return true;
			}

			return false;
		}

		internal string GetDeviceID()
		{
			// Prefers the telephony DeviceId and falls back to the Secure ANDROID_ID setting when
			// that is null or empty.
			var deviceId = ((global::Android.Telephony.TelephonyManager)GetSystemService (Context.TelephonyService)).DeviceId;
			if (string.IsNullOrEmpty (deviceId))
			{
				return Settings.Secure.GetString (ContentResolver, Settings.Secure.AndroidId);
			}

			return deviceId;
		}

		/// <summary>
		/// Below API 23, stops a listening geolocator and removes any GPS test provider. It then
		/// sends the GPS provider the delete_aiding_data, force_xtra_injection and
		/// force_time_injection commands. On API 23 and later it does nothing.
		/// </summary>
		private void ResetLocationServices()
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				if (geolocator != null && geolocator.IsListening)
				{
					geolocator.StopListening ();
				}

				var locationManager = GetSystemService (Context.LocationService) as LocationManager;
				// Failures here, such as no GPS test provider existing, are ignored.
				try 
				{
					locationManager.RemoveTestProvider(LocationManager.GpsProvider);
				}
				catch {
				}

				var criteria = new Criteria { 
					Accuracy = Accuracy.Fine, 
					PowerRequirement = Power.NoRequirement 
				};
				var bundle = new Bundle ();

				// GetProviders(false) includes disabled providers, so the commands are sent even
				// when GPS is switched off.
				var provider = locationManager.GetProviders(false).ToList().FirstOrDefault(x => x == LocationManager.GpsProvider);
				if (provider != null)
				{
					locationManager.SendExtraCommand (provider, "delete_aiding_data", null);
					locationManager.SendExtraCommand (provider, "force_xtra_injection", bundle);
					locationManager.SendExtraCommand (provider, "force_time_injection", bundle);
				}
			}
		}

		/// <summary>
		/// Creates the geolocator once; later calls return early, so OnPositionChanged is attached
		/// only one time. DesiredAccuracy 50 asks for fixes within 50 metres.
		/// </summary>
		private void SetupGeoLocation()
		{
			if (geolocator != null)
			{
				return;
			}

			var locationManager = GetSystemService (Context.LocationService) as LocationManager;
			try 
			{
				locationManager.RemoveTestProvider(LocationManager.GpsProvider);
			}
			catch {}

			geolocator = new Geolocator (this) { DesiredAccuracy = 50 };
			geolocator.PositionChanged += OnPositionChanged;
		}

		Geolocator geolocator;
		CancellationTokenSource cancelSource;
		/// <summary>
		/// Lazily creates the geolocator and shows the location-disabled dialog when geolocation is
		/// unavailable or off. Otherwise it waits up to timeout milliseconds (30000 by default) for
		/// one fix and copies it into the coordinate fields. Any failure, timeout included, is
		/// reported through ECPrintException, which may also show an error dialog, and yields
		/// false.
		/// </summary>
		internal async Task<bool> GetPositionAsync (int timeout = 30000)
		{
			if (geolocator == null)
			{
				SetupGeoLocation ();
			}

			if (!geolocator.IsGeolocationAvailable || !geolocator.IsGeolocationEnabled)
			{
				ShowLocationDisabledMessage ();
				return false;
			}

			// Each call stores a fresh source in the field, so cancelSource holds the token of the
			// latest request only.
			cancelSource = new CancellationTokenSource();

			try
			{
				var pos = await geolocator.GetPositionAsync (timeout, cancelSource.Token);

				latitude = pos.Latitude;
				longitude = pos.Longitude;
				altitude = pos.Altitude;
				heading = pos.Heading;
				speed = pos.Speed;

				return true;
			} 
			catch (Exception ex)
			{
				ex.ECPrintException (this);
				return false;
			}
		}
		
		/// <summary>
		/// Posts the update to the UI thread, so the five fields are written there rather than on
		/// the thread raising the event.
		/// </summary>
		protected void OnPositionChanged(object sender, PositionEventArgs e)
		{
			RunOnUiThread (() => {
				latitude = e.Position.Latitude;
				longitude = e.Position.Longitude;
				altitude = e.Position.Altitude;
				heading = e.Position.Heading;
				speed = e.Position.Speed;
			});
		}
		
		/// <summary>
		/// Last known fix, set by GetPositionAsync or OnPositionChanged; 0 until the first fix
		/// arrives.
		/// </summary>
		internal double latitude;
		internal double longitude;
		internal double altitude;
		internal double heading;
		internal double speed;

		/// <summary>
		/// Asks the Geocoder for at most one address and joins its lines with single spaces. With
		/// no address, the null reference throws inside the try, the error is reported, and an
		/// empty string is returned. The parameters shadow the stored coordinate fields.
		/// </summary>
		public string getReverseGeoLocation(double latitude, double longitude)
		{
			var ret = string.Empty;
			try
			{
				var geo = new Geocoder (this);
	    		var addresss = geo.GetFromLocation(latitude, longitude, 1);
				var address = addresss.FirstOrDefault ();
				
				int i = 0;
				while(true)
				{
					
					//The Houston is line0, Seabrook line1, Texas line2 etc
					var addressLine = address.GetAddressLine(i);
		    
					if (addressLine == null)
					{
						break;
					}
					// Trimming before and after the append keeps one space between lines and none
					// at the ends: "" becomes "A", then "A B".
					ret = ret.TrimEnd(' '); // Remove last space
					ret = ret +' '+addressLine ;
					ret = ret.TrimStart(' '); // Remove leading space
					i++;
				}
			}
			catch (Exception ex)
			{
				ex.ECPrintException (this);
			}

			return ret;
		}
		// --------------------------------------------------------------------- 

		// ********************************** fragment manager ********************************** 
		public void ShowFragment(Android.Support.V4.App.Fragment newFragment)
		{
			// A null layout id makes ReplaceFragment use Resource.Id.content_frame.
			ReplaceFragment (null, newFragment);
		}

		public void ShowFragment(int idLayout, Android.Support.V4.App.Fragment newFragment)
		{
			ReplaceFragment (idLayout, newFragment);
		}

		/// <summary>
		/// PreferenceFragment is a framework fragment, so this overload uses FragmentManager
		/// instead of SupportFragmentManager.
		/// </summary>
		public void ShowFragment(int idLayout, PreferenceFragment newFragment)
		{
			try {
				var transaction = this.FragmentManager.BeginTransaction ();
				transaction.Replace (idLayout, newFragment);
				transaction.Commit ();
			} catch (Exception ex) {
				ex.ECPrintException (this);
			}
		}

		public void ShowFragment(Type type)
		{
			try {
				// The type needs a public parameterless constructor and must derive from the
				// support Fragment; otherwise CreateInstance or the cast throws and the error is
				// only reported.
				var f = (Android.Support.V4.App.Fragment)Activator.CreateInstance (type);
				ReplaceFragment (null, f);
			} catch (Exception ex) {
				ex.ECPrintException (this);
			}
		}

		/// <summary>
		/// Replace removes whatever fragment the container holds, and the transaction is not added
		/// to the back stack, so Back does not restore it. A Commit after the activity state is
		/// saved throws, and that is caught and reported.
		/// </summary>
		private void ReplaceFragment(int? idLayout, Android.Support.V4.App.Fragment newFragment)
		{
			try {
				var transaction = this.SupportFragmentManager.BeginTransaction ();
				transaction.Replace (idLayout??Resource.Id.content_frame, newFragment);
				transaction.Commit ();
			} catch (Exception ex) {
				ex.ECPrintException (this);
			}
		}
		// --------------------------------------------------------------------- 

		// ********************************** ShowMessage ********************************** 
		public void ShowMessage(int title, int message)
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}

			// With null button texts and handlers, the dialog gets a single OK button that only
			// dismisses; no Cancel is added because noText and evNo are both null.
			ShowMessage(GetString(title), GetString(message), null, null, null, null, null);
		}
		public void ShowMessage(String title, String message)
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}

			ShowMessage(title, message, null, null, null, null, null);
		}
		public void ShowMessage(int? title, int message, int? yesText, EventHandler<DialogClickEventArgs> evYes)
		{
			// The six-argument overload replaces the null cancel text, so dialogs opened through
			// here always get a Cancel button.
			ShowMessage (title, message, yesText, evYes, null, null);
		}
		public void ShowMessage(int title, string[] items, EventHandler<DialogClickEventArgs> itemClick)
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}
			
			// Gives a list dialog. The items take the place of the positive button and the
			// message, leaving Cancel as the only button.
			ShowMessage (GetString (title), null, null, null, GetString (Resource.String.cancel), null, null, items, itemClick);
		}
		public void ShowMessage(int title, int? yesTxt, EventHandler<DialogClickEventArgs> evYes, int? noText, EventHandler<DialogClickEventArgs> evNo, View view)
		{
			if (this == null || this.IsFinishing)
			{
				return;
			}
			yesTxt = yesTxt??Resource.String.ok;
			noText = noText??Resource.String.cancel;
			// Gives a dialog around a custom view with no message; OK and Cancel are both shown,
			// with default texts when their ids are null.
			ShowMessage(GetString(title), null, GetString(yesTxt.Value), evYes, GetString(noText.Value), evNo, view);
		}
		public void ShowMessage(int? title, int message, int? yesText, EventHandler<DialogClickEventArgs> evYes, int? noText, EventHandler<DialogClickEventArgs> evNo)
		{
			title = title??Resource.String.title;
			yesText = yesText??Resource.String.ok;
			noText = noText??Resource.String.cancel;

			ShowMessage(GetString(title.Value), GetString(message), GetString(yesText.Value), evYes, GetString(noText.Value), evNo, null);
		}
		/// <summary>
		/// Every other ShowMessage overload ends here. An empty title or yes text falls back to a
		/// resource, and the positive button is set only when there is no item list. A negative
		/// button appears when either a text or a handler is given.
		/// </summary>
		public void ShowMessage(String title, String message, String yesText, EventHandler<DialogClickEventArgs> evYes, String noText, EventHandler<DialogClickEventArgs> evNo, View view = null, string[] items = null, EventHandler<DialogClickEventArgs> itemClick = null)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder (this);

			if (string.IsNullOrEmpty (title))
				title = GetString (Resource.String.title);
			
			builder.SetTitle (title);

			if (string.IsNullOrEmpty (yesText)) 
				yesText = GetString (Resource.String.ok);
			
			if (evYes == null) 
				evYes = (sender, e) => { };
			
			if (items == null)
				builder.SetPositiveButton (yesText, evYes);
			
			if (!string.IsNullOrEmpty (message))
			{
				builder.SetMessage (message);
			}

			if (view != null)
			{
				builder.SetView (view);
			}

			if (items != null)
			{
				if (itemClick == null)
					itemClick = (sender, e) => { };
				builder.SetItems (items, itemClick);
			}

			if (!string.IsNullOrEmpty (noText) || evNo != null)
			{
				if (string.IsNullOrEmpty (noText))
					noText = GetString (Resource.String.cancel);
				
				if (evNo == null)
					evNo = (sender, e) => { };
				
				builder.SetNegativeButton (noText, evNo);
			}

			var alert = builder.Create ();
 
			RunOnUiThread (alert.Show);

			// On the UI thread, RunOnUiThread shows the dialog at once, so the message view exists
			// and is centred. Off the UI thread it may not be built yet, and the null check then
			// skips centring.
			var messageText = (TextView)alert.FindViewById (global::Android.Resource.Id.Message);

			if (messageText != null)
			{
				messageText.Gravity = GravityFlags.Center;
			}
		}

		public void ShowMessageSnackbar(int message)
		{
			ShowMessageSnackbar (GetString(message));
		}

		public void ShowMessageSnackbarError(int message)
		{
			var messageString = GetString (message);
			// Error snackbars get the RED background and a 10000 ms duration, since Snackbar reads
			// positive durations as milliseconds.
			ShowMessageSnackbar (messageString, null, null, RED, 10000);
		}

		public void ShowMessageSnackbar(string message)
		{
			ShowMessageSnackbar (message, null, null);
		}

		public void ShowMessageSnackbar(int message, int? undoText, Action<View> action)
		{
			undoText = undoText??Resource.String.undo;
			action = action??(view => {});

			ShowMessageSnackbar (GetString(message), GetString(undoText.Value), action);
		}

		/// <summary>
		/// The value -5 stands for no duration given, which makes dt 0 (Snackbar.LengthLong);
		/// any other value, including the Snackbar length constants, is passed through.
		/// </summary>
		public void ShowMessageSnackbar(string message, string undoText, Action<View> action, string color = null, int duration = -5)
		{
			try
			{
				// Every snackbar gets an action button: without text it shows the undo string, and
				// without an action it only dismisses.
				if (string.IsNullOrEmpty (undoText))
				{
					undoText = GetString(Resource.String.undo);
				}

				var colorString = BLUE;
				var dt = 0;
				if (duration != -5)
				{
					dt = duration;
				}

				if (!string.IsNullOrEmpty (color))
				{
					colorString = color;
				}
				// Parsing happens before the UI post, so a malformed colour string throws here and
				// is caught below.
				var colorT = GetIntByHex (colorString);

				if (action == null)
				{
					action = view => {};
				}

				RunOnUiThread(() => 
				{
					// Anchored on the window's root content view instead of a view from the
					// subclass's layout.
					var snackBar = Android.Support.Design.Widget.Snackbar.Make (FindViewById(global::Android.Resource.Id.Content), message, dt)
							.SetAction(undoText, action);
					snackBar.View.SetBackgroundColor (new Color(colorT));
					snackBar.Show ();
				});
			}
			catch (Exception ex)
			{
				ex.ECPrintException (this);
				return;
			}
		}

		public void HideKeyBoard()
		{
			// The focused view supplies the window token, so with nothing focused the keyboard is
			// left alone.
			if (this.CurrentFocus == null)
			{
				return;
			}

			var inputManager = this.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
			// NotAlways leaves a keyboard that was shown with the forced flag in place.
			inputManager.HideSoftInputFromWindow (this.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
		}

		// ********************************** Loading ********************************** 
		public void ShowLoading (bool is_loading)
		{
			// Posted to the UI thread so background work can call it.
			RunOnUiThread (() => 
			{
				isLoading = is_loading;
				pnlLoading.Visibility = is_loading ? ViewStates.Visible : ViewStates.Gone;
				pnlLoading.Clickable = false;
				pnlLoading.Enabled = false;
				
				// Loading ends by re-enabling every view under drawerLayout, so any view disabled
				// individually before loading comes back enabled.
				enableDisableView(drawerLayout, !is_loading);
			});
		}

		/// <summary>
		/// Recurses depth-first through ViewGroups, giving the view and each descendant the same
		/// Enabled value.
		/// </summary>
		public void enableDisableView(View view, bool enabled) 
		{
			if (view == null)
			{
				return;
			}
			
			view.Enabled = enabled;
			
			if(view is ViewGroup)
			{
				var group = (ViewGroup)view;
				
				for(int idx = 0 ; idx < group.ChildCount ; idx++)
				{
					enableDisableView(group.GetChildAt(idx), enabled);
				}
			}
		}

		int GetIntByHex (string hexValue)
		{
			// HexNumber accepts no 0x or # prefix; an eight-digit string whose top digit is above
			// 7 parses to a negative int, which Color(int) still reads as ARGB.
			return int.Parse (hexValue, System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Shows the success snackbar or the red error snackbar according to
		/// PelriTra.Utilities.IsOkRequest, and returns that flag.
		/// </summary>
		public bool ShowStatusMessage ()
		{
			if (PelriTra.Utilities.IsOkRequest)
			{
				ShowMessageSnackbar (Resource.String.success_process);
				return true;
			}
			else
			{
				ShowMessageSnackbarError (Resource.String.fail_process);
				return false;
			}
		}

		public void OpenUrl (string uri)
		{
			// With no app able to handle the URI, StartActivity throws ActivityNotFoundException,
			// which is not caught here.
			var data = global::Android.Net.Uri.Parse (uri);
			var intent = new Intent (Intent.ActionView, data);
			StartActivity (intent);
		}
	}
}
