// Stand-in of the Android API (Mono.Android): Android.Content, Android.Content.PM, Android.OS,
// Android.Net, Android.Provider, Android.Util, Android.Telephony, Android.Locations, Android.Content.Res, and the
// namespaces the app imports without using (Android.Text, Android.Webkit).
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.StandIn;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string TelephonyService = "phone";
		public const string LocationService = "location";
		public const string InputMethodService = "input_method";
		public const string AlarmService = "alarm";
		public const string CameraService = "camera";

		public string GetString (int resId) => StandIn.Res.String (resId);
		public string GetText (int resId) => StandIn.Res.String (resId);
		public Java.Lang.Object GetSystemService (string name) => Sys.Service (name);
		public ContentResolver ContentResolver => Sys.Resolver;
		public PM.PackageManager PackageManager => Sys.Packages;
		public Context ApplicationContext => Android.App.Application.Context;
		public string PackageName => Sys.PackageName;
		public void StartActivity (Intent intent) => Sys.Start (intent, this, -1, null);
		public void StartActivity (Type type) => StartActivity (new Intent (this, type));
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal ContentResolver () { }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		internal const string ActionMain = "android.intent.action.MAIN";
		internal readonly Type Component;
		internal readonly string Action;
		internal ActivityFlags Flags;
		internal readonly Dictionary<string, object> Extras = new Dictionary<string, object> ();

		public Intent (Context context, Type type) { Component = type; }
		public Intent (string action) { Action = action; }
		public Intent (string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public Android.Net.Uri Data { get; }
		public Intent AddFlags (ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags (ActivityFlags flags) { Flags = flags; return this; }
		public Intent PutExtra (string name, string value) { Extras [name] = value; return this; }
		public Intent PutExtra (string name, bool value) { Extras [name] = value; return this; }
		public Intent PutExtra (string name, string[] value) { Extras [name] = value; return this; }
		public string GetStringExtra (string name) => Extras.TryGetValue (name, out var v) ? v as string : null;
		public bool GetBooleanExtra (string name, bool defaultValue) => Extras.TryGetValue (name, out var v) && v is bool b ? b : defaultValue;
		public string[] GetStringArrayExtra (string name) => Extras.TryGetValue (name, out var v) ? v as string[] : null;
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x4000000,
		NewTask = 0x10000000,
		ClearTask = 0x8000,
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive (Context context, Intent intent);
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
	}

	public interface IDialogInterface
	{
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick (IDialogInterface dialog, int which);
	}

	public interface IDialogInterfaceOnMultiChoiceClickListener
	{
		void OnClick (IDialogInterface dialog, int which, bool isChecked);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; }
	}

	public interface ISharedPreferences
	{
		string GetString (string key, string defValue);
		int GetInt (string key, int defValue);
		bool GetBoolean (string key, bool defValue);
		ISharedPreferencesEditor Edit ();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor PutInt (string key, int value);
		ISharedPreferencesEditor PutBoolean (string key, bool value);
		ISharedPreferencesEditor Remove (string key);
		bool Commit ();
	}
}

namespace Android.Content.Res
{
	public class ColorStateList : Java.Lang.Object { }
}

namespace Android.Content.PM
{
	public class PackageManager : Java.Lang.Object
	{
		internal PackageManager () { }

		/// <summary>
		/// Lists only the app's own package, whatever the flags; Android lists every installed
		/// application.
		/// </summary>
		public IList<ApplicationInfo> GetInstalledApplications (PackageInfoFlags flags) =>
			new List<ApplicationInfo> { new ApplicationInfo { PackageName = Sys.PackageName } };

		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags)
		{
			// An unknown package throws InvalidOperationException here, where Android throws
			// PackageManager.NameNotFoundException; only this app's version name and permissions
			// come back, whatever the flags.
			if (packageName != Sys.PackageName)
				throw new InvalidOperationException ("NameNotFoundException: " + packageName);
			return new PackageInfo { VersionName = Sys.VersionName, RequestedPermissions = Sys.Permissions };
		}
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public IList<string> RequestedPermissions { get; internal set; }
		public string VersionName { get; internal set; }
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Permissions = 4096,
		MetaData = 128,
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		public Bundle () { }
	}

	public class Build : Java.Lang.Object
	{
		public static class VERSION
		{
			/// <summary>
			/// Fixed at API level 23 (M) in this stub; on Android it is the level of the device's
			/// system.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
		}
	}

	public enum BuildVersionCodes
	{
		M = 23,
	}

	public sealed class SystemClock : Java.Lang.Object
	{
		public static long ElapsedRealtime () => System.Environment.TickCount64;
	}

	public class Environment : Java.Lang.Object
	{
		/// <summary>
		/// A folder under the host's temp path in this stub, not the device's external storage.
		/// </summary>
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "sdcard"));
	}

	public class Handler : Java.Lang.Object
	{
		internal Handler () { }
	}

	public interface IBinder
	{
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse (string uriString) => new StringUri (uriString);

		sealed class StringUri : Uri
		{
			readonly string text;
			public StringUri (string text) { this.text = text; }
			public override string ToString () => text;
		}
	}
}

namespace Android.Provider
{
	public sealed class Settings : Java.Lang.Object
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
		public const string ActionApplicationDevelopmentSettings = "android.settings.APPLICATION_DEVELOPMENT_SETTINGS";

		public sealed class Secure : Java.Lang.Object
		{
			public const string AllowMockLocation = "mock_location";
			public const string AndroidId = "android_id";

			/// <summary>
			/// Gives 0 for every setting, unlike Android, which reads the stored value.
			/// </summary>
			public static int GetInt (Android.Content.ContentResolver cr, string name) => 0;
			/// <summary>
			/// Only android_id has a value here; every other setting gives null.
			/// </summary>
			public static string GetString (Android.Content.ContentResolver cr, string name) => name == AndroidId ? Device.AndroidId : null;
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
	}

	public enum ComplexUnitType
	{
		Dip = 1,
	}
}

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
		internal TelephonyManager () { }
		public string DeviceId => Device.Id;
	}
}

namespace Android.Locations
{
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		internal LocationManager () { }
		public void RemoveTestProvider (string provider) { }
		/// <summary>
		/// A fixed list that ignores enabledOnly; Android returns the device's providers, only the
		/// enabled ones when asked.
		/// </summary>
		public IList<string> GetProviders (bool enabledOnly) => new List<string> { "passive", "gps", "network" };
		/// <summary>
		/// Always true here; Android hands the command to the provider and reports its result.
		/// </summary>
		public bool SendExtraCommand (string provider, string command, Android.OS.Bundle extras) => true;
	}

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public Power PowerRequirement { get; set; }
	}

	public enum Accuracy
	{
		Fine = 1,
	}

	public enum Power
	{
		NoRequirement = 0,
	}

	public class Geocoder : Java.Lang.Object
	{
		public Geocoder (Android.Content.Context context) { }

		// The address of a point is made from its coordinates.
		public IList<Address> GetFromLocation (double latitude, double longitude, int maxResults) =>
			new List<Address> { new Address (string.Format (CultureInfo.InvariantCulture, "{0:0.00000}, {1:0.00000}", latitude, longitude)) };
	}

	public class Address : Java.Lang.Object
	{
		readonly string[] lines;
		internal Address (params string[] lines) { this.lines = lines; }
		public string GetAddressLine (int index) => index < lines.Length ? lines [index] : null;
	}
}

namespace Android.Text
{
	// The app imports this namespace and uses no type from it.
	internal static class NamespaceAnchor { }
}

namespace Android.Webkit
{
	// The app imports this namespace and uses no type from it.
	internal static class NamespaceAnchor { }
}
