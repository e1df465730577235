// Part of the Android stand-in: the system side of the platform. The activity stack and the
// starting of intents, fragment managers, options menus, shared preferences, and the records of
// what the app shows outside its views (dialogs, snackbar, notifications, alarms, opened URLs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.StandIn
{
	public class PhoneException : Exception
	{
		public PhoneException (string message) : base (message) { }
	}

	internal static class Device
	{
		internal static string Id = "000000000000000", AndroidId = "9774d56d682e549c";
		internal static double? Latitude, Longitude;
	}

	internal static class Sys
	{
		internal static Assembly App;
		internal static Type Launcher;
		internal static string PackageName = "app", VersionName = "1.0";
		internal static IList<string> Permissions = new List<string> ();
		internal static HashSet<string> Declared;
		internal static readonly List<Activity> Activities = new List<Activity> ();
		internal static readonly List<Dialog> Dialogs = new List<Dialog> ();
		internal static readonly List<(int Id, Notification N)> Notes = new List<(int, Notification)> ();
		internal static readonly List<(long When, PendingIntent P)> Alarms = new List<(long, PendingIntent)> ();
		internal static readonly List<string> Outside = new List<string> (), Problems = new List<string> ();
		internal static readonly List<Exception> Crashes = new List<Exception> ();
		internal static Android.Support.Design.Widget.Snackbar Snack;
		internal static bool Background;
		internal static readonly ContentResolver Resolver = new ContentResolver ();
		internal static readonly PackageManager Packages = new PackageManager ();
		internal static readonly IBinder Token = new Binder ();
		static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object> {
			[Context.TelephonyService] = new Android.Telephony.TelephonyManager (),
			[Context.LocationService] = new Android.Locations.LocationManager (),
			[Context.InputMethodService] = new Android.Views.InputMethods.InputMethodManager (),
			[Context.AlarmService] = new AlarmManager (),
			[Context.CameraService] = new Android.Hardware.Camera2.CameraManager (),
		};

		sealed class Binder : Java.Lang.Object, IBinder { }

		internal static Activity Top => Activities.LastOrDefault ();
		internal static Java.Lang.Object Service (string name) => services.TryGetValue (name, out var s) ? s : null;

		internal static void Problem (string text)
		{
			lock (Problems)
				Problems.Add (text);
		}

		internal static void Crash (Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			lock (Problems)
				Crashes.Add (e);
			var at = e.StackTrace?.Split ('\n').Select (l => l.Trim ()).FirstOrDefault (l => !l.Contains (" System.") && !l.Contains (" Android.")) ?? "";
			Problem ($"crash: {e.GetType ().Name}: {e.Message} {at}");
		}

		// The app: its assembly, the manifest's launcher, package, version and permissions, and
		// its Resources folder, all from the output folder the app was built to.
		internal static void Init (Assembly app)
		{
			XNamespace a = "http://schemas.android.com/apk/res/android";
			var baseDir = AppContext.BaseDirectory;
			var path = Manifest (app == null ? null : Path.GetDirectoryName (app.Location)) ?? Manifest (baseDir);
			var m = path == null ? null : XElement.Load (path);
			var launcher = m?.Descendants ("activity").FirstOrDefault (e => e.Descendants ("action").Any (x => (string)x.Attribute (a + "name") == Intent.ActionMain))?.Attribute (a + "name")?.Value;
			App = app ?? FindApp (launcher, baseDir) ?? throw new PhoneException ("the app's assembly was not found in " + baseDir);
			var types = App.GetTypes ();
			Launcher = types.FirstOrDefault (t => string.Equals (t.FullName, launcher, StringComparison.OrdinalIgnoreCase))
				?? types.FirstOrDefault (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true)
				?? throw new PhoneException ("the app has no launcher activity");
			PackageName = m?.Attribute ("package")?.Value ?? App.GetName ().Name;
			VersionName = m?.Attribute (a + "versionName")?.Value ?? "1.0";
			Permissions = m?.Elements ("uses-permission").Select (e => (string)e.Attribute (a + "name")).ToList () ?? new List<string> ();
			Declared = m == null ? null : new HashSet<string> (m.Descendants ("activity").Select (e => (string)e.Attribute (a + "name")));
			var dir = Path.Combine (Path.GetDirectoryName (App.Location), "Resources");
			Res.Init (App, Directory.Exists (dir) ? dir : Path.Combine (baseDir, "Resources"));
		}

		static string Manifest (string dir) => dir == null ? null :
			new[] { Path.Combine (dir, "AndroidManifest.xml"), Path.Combine (dir, "Properties", "AndroidManifest.xml") }.FirstOrDefault (File.Exists);

		static Assembly FindApp (string launcher, string dir)
		{
			foreach (var f in Directory.GetFiles (dir, "*.dll")) {
				var n = Path.GetFileNameWithoutExtension (f);
				if (n == "Mono.Android" || n.StartsWith ("System.") || n.StartsWith ("Microsoft.") || n.StartsWith ("xunit"))
					continue;
				try {
					var asm = Assembly.LoadFrom (f);
					if (launcher != null ? asm.GetType (launcher) != null : asm.GetTypes ().Any (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true))
						return asm;
				} catch (Exception) {
				}
			}
			return null;
		}

		internal static void Reset ()
		{
			foreach (var a in Activities.ToArray ().Reverse ())
				Remove (a);
			Dialogs.Clear ();
			Outside.Clear ();
			lock (Problems) {
				Problems.Clear ();
				Crashes.Clear ();
			}
			Snack = null;
			Background = false;
			Prefs.Default.Forget ();
		}

		// Activities

		// Like the platform, starts the activity on a later turn of the UI thread; an intent that
		// no activity of the app takes is opened outside (a browser, the settings app).
		internal static void Start (Intent intent, Context from, int requestCode, IFrag requester) => Looper.Main.Post (() => {
			var type = Resolve (intent);
			if (type == null)
				Outside.Add (intent.Data?.ToString () ?? intent.Action);
			else
				Launch (type, intent, from as Activity, requestCode, requester);
		});

		static Type Resolve (Intent i)
		{
			if (i.Component != null)
				return i.Component;
			if (i.Action != Intent.ActionView || i.Data == null || App == null || !System.Uri.TryCreate (i.Data.ToString (), UriKind.Absolute, out var u))
				return null;
			return App.GetTypes ().FirstOrDefault (t => t.GetCustomAttributes<IntentFilterAttribute> ().Any (f => f.Actions.Contains (i.Action)
				&& string.Equals (f.DataScheme, u.Scheme, StringComparison.OrdinalIgnoreCase)
				&& (f.DataHost == null || string.Equals (f.DataHost, u.Host, StringComparison.OrdinalIgnoreCase))));
		}

		static void Launch (Type type, Intent intent, Activity caller, int requestCode, IFrag requester)
		{
			if (!typeof (Activity).IsAssignableFrom (type))
				throw new InvalidOperationException (type + " is not an activity");
			// An activity missing from the manifest is only recorded as a problem and still
			// starts, where Android throws ActivityNotFoundException.
			if (Declared != null && !Declared.Contains (type.FullName))
				Problem (type.FullName + " is not declared in AndroidManifest.xml");
			// ClearTask empties the stack here on its own, while Android honours it only together
			// with NewTask; the launch mode in the activity attribute is never read.
			if ((intent.Flags & ActivityFlags.ClearTask) != 0)
				foreach (var a in Activities.ToArray ().Reverse ())
					Remove (a);
			else if ((intent.Flags & ActivityFlags.ClearTop) != 0 && Activities.Any (a => a.GetType () == type))
				foreach (var a in Activities.Skip (Activities.FindIndex (x => x.GetType () == type)).Reverse ().ToArray ())
					Remove (a);
			var top = Top;
			if (top != null) {
				top.Pause ();
				if (top.NoHistory)
					Remove (top);
			}
			var attr = type.GetCustomAttribute<ActivityAttribute> ();
			var act = (Activity)Activator.CreateInstance (type);
			act.Intent = intent;
			act.Caller = caller;
			act.RequestCode = requestCode;
			act.Requester = requester;
			act.NoHistory = attr?.NoHistory ?? false;
			act.Title = attr?.Label == null ? null : Res.Text (attr.Label);
			Activities.Add (act);
			Background = false;
			Snack = null;
			act.Create ();
			if (!act.IsFinishing)
				act.Begin ();
		}

		internal static void Remove (Activity a)
		{
			a.IsFinishing = true;
			Activities.Remove (a);
			Dialogs.RemoveAll (d => d.Owner == a);
			a.Destroy ();
		}

		internal static void Finish (Activity a)
		{
			a.IsFinishing = true;
			Looper.Main.Post (() => {
				if (!Activities.Contains (a))
					return;
				var wasTop = a == Top;
				Remove (a);
				var t = Top;
				if (!wasTop || t == null)
					return;
				if (a.RequestCode >= 0 && a.Caller == t)
					t.Deliver (a.RequestCode, a.ResultCode, a.ResultData, a.Requester);
				if (!t.Resumed)
					t.Begin ();
			});
		}

		internal static void Focus (View v)
		{
			if (v.Ctx is Activity a)
				a.Focused = v;
		}

		// Options menu: made when the activity sets its action bar, and again when invalidated or
		// when a fragment with a menu comes or goes; without an action bar, when the phone presses the menu key.

		internal static void QueueMenu (Activity a)
		{
			if (a == null || a.MenuQueued)
				return;
			a.MenuQueued = true;
			Looper.Main.Post (() => {
				a.MenuQueued = false;
				if (Activities.Contains (a) && a.HasActionBar)
					BuildMenu (a);
			});
		}

		internal static void BuildMenu (Activity a)
		{
			var m = a.OptionsMenu ??= new Menu ();
			m.Clear ();
			var show = a.OnCreateOptionsMenu (m);
			show |= a.Platform.Menu (m, a.MenuInflater) | a.Support.Menu (m, a.MenuInflater);
			a.MenuShown = show;
		}

		internal static void SelectMenu (Activity a, IMenuItem item)
		{
			if (!a.OnOptionsItemSelected (item) && !a.Platform.Select (item))
				a.Support.Select (item);
		}

		// Dialogs, alarms and notifications

		internal static void ShowDialog (Dialog d)
		{
			if (!Dialogs.Contains (d))
				Dialogs.Add (d);
		}

		internal static void SetAlarm (long when, PendingIntent p)
		{
			Alarms.RemoveAll (x => x.P.Same (p));
			Alarms.Add ((when, p));
		}

		internal static void Notify (int id, Notification n)
		{
			Notes.RemoveAll (x => x.Id == id);
			Notes.Add ((id, n));
		}

		internal static void Deliver (PendingIntent p)
		{
			if (p.Broadcast)
				((BroadcastReceiver)Activator.CreateInstance (p.Intent.Component, true)).OnReceive (Application.Context, p.Intent);
			else
				Start (p.Intent, Application.Context, -1, null);
		}
	}

	// A fragment as its manager sees it (support and platform fragments alike).
	internal interface IFrag
	{
		FragState S { get; }
		View Create (LayoutInflater inflater, ViewGroup container);
		void Created ();
		void Resume ();
		void Pause ();
		void Destroy ();
		void Menu (IMenu menu, MenuInflater inflater);
		bool Select (IMenuItem item);
		void Result (int requestCode, int resultCode, Intent data);
	}

	internal sealed class FragState
	{
		public Activity Activity;
		public FragHost Host, Child;
		public View View;
		public ViewGroup Container;
		public int ContainerId;
		public bool Added, Resumed, HasMenu;
	}

	internal readonly record struct FragOp (char Kind, IFrag F, int Id);

	// A fragment manager: of an activity (Parent null) or the child manager of a fragment.
	internal sealed class FragHost
	{
		readonly Activity activity;
		internal readonly IFrag Parent;
		internal readonly List<IFrag> Frags = new List<IFrag> ();
		readonly List<List<FragOp>> back = new List<List<FragOp>> ();
		Android.Support.V4.App.FragmentManager support;
		Android.App.FragmentManager app;

		internal FragHost (Activity activity, IFrag parent) { this.activity = activity; Parent = parent; }

		internal Activity Owner => activity ?? Parent.S.Activity;
		internal Android.Support.V4.App.FragmentManager Support => support ??= new Android.Support.V4.App.FragmentManager (this);
		internal Android.App.FragmentManager App => app ??= new Android.App.FragmentManager (this);
		internal bool Alive => Parent == null ? Sys.Activities.Contains (activity) : Parent.S.Added;
		bool Running => Parent == null ? activity.Resumed : Parent.S.Resumed;

		internal int Commit (List<FragOp> ops, bool toBackStack)
		{
			var list = ops.ToList ();
			Looper.Main.Post (() => Run (list, toBackStack));
			// Returns the current back stack count whether or not the transaction goes on the back
			// stack, whereas Android returns a negative number when addToBackStack was not called.
			return back.Count;
		}

		void Run (List<FragOp> ops, bool toBackStack)
		{
			if (!Alive)
				return;
			var undo = new List<FragOp> ();
			foreach (var op in ops) {
				if (op.Kind == 'r')
					foreach (var f in Frags.Where (x => x.S.ContainerId == op.Id).ToList ()) {
						Remove (f);
						undo.Insert (0, new FragOp ('a', f, op.Id));
					}
				if (op.Kind == 'd') {
					undo.Insert (0, new FragOp ('a', op.F, op.F.S.ContainerId));
					Remove (op.F);
				} else {
					Add (op.F, op.Id, null);
					undo.Insert (0, new FragOp ('d', op.F, op.Id));
				}
			}
			if (toBackStack)
				back.Add (undo);
		}

		internal bool Pop ()
		{
			if (back.Count == 0)
				return false;
			var undo = back [back.Count - 1];
			back.RemoveAt (back.Count - 1);
			foreach (var op in undo)
				if (op.Kind == 'd')
					Remove (op.F);
				else
					Add (op.F, op.Id, null);
			return true;
		}

		internal void Add (IFrag f, int containerId, ViewGroup container)
		{
			var s = f.S;
			// Throws InvalidOperationException where Android throws IllegalStateException for a
			// fragment that is already added.
			if (s.Added)
				throw new InvalidOperationException ("Fragment already added: " + f.GetType ().Name);
			container ??= containerId == 0 ? null : (Parent == null ? Owner.Decor : Parent.S.View)?.FindViewById (containerId) as ViewGroup;
			if (containerId != 0 && container == null)
				throw new InvalidOperationException ($"No view found for id 0x{containerId:x} ({Res.IdName (containerId)}) for fragment {f.GetType ().Name}");
			s.Activity = Owner;
			s.Host = this;
			s.ContainerId = containerId;
			s.Container = container;
			s.Added = true;
			Frags.Add (f);
			s.View = f.Create (new LayoutInflater (Owner, f), container);
			if (s.View != null)
				container?.AddView (s.View);
			f.Created ();
			if (Running)
				Resume (f);
			if (s.HasMenu)
				Sys.QueueMenu (Owner);
		}

		internal void Remove (IFrag f)
		{
			var s = f.S;
			if (!s.Added)
				return;
			Pause (f);
			if (s.Child != null)
				s.Child.Clear ();
			if (s.View != null)
				s.Container?.RemoveView (s.View);
			s.Added = false;
			Frags.Remove (f);
			f.Destroy ();
			s.View = null;
			if (s.HasMenu)
				Sys.QueueMenu (Owner);
		}

		internal void Clear ()
		{
			foreach (var f in Frags.ToArray ())
				Remove (f);
		}

		static void Resume (IFrag f)
		{
			if (f.S.Resumed || !f.S.Added)
				return;
			f.S.Resumed = true;
			f.Resume ();
			f.S.Child?.Resume ();
		}

		static void Pause (IFrag f)
		{
			if (!f.S.Resumed)
				return;
			f.S.Child?.Pause ();
			f.S.Resumed = false;
			f.Pause ();
		}

		internal void Resume ()
		{
			foreach (var f in Frags.ToArray ())
				Resume (f);
		}

		internal void Pause ()
		{
			foreach (var f in Frags.ToArray ())
				Pause (f);
		}

		internal IFrag FindById (int id) => Frags.LastOrDefault (f => f.S.ContainerId == id || f.S.View?.Id == id);

		internal bool Menu (IMenu menu, MenuInflater inflater)
		{
			var show = false;
			foreach (var f in Frags.ToArray ()) {
				if (f.S.HasMenu) {
					f.Menu (menu, inflater);
					show = true;
				}
				show |= f.S.Child?.Menu (menu, inflater) ?? false;
			}
			return show;
		}

		internal bool Select (IMenuItem item) => Frags.ToArray ().Any (f => f.S.HasMenu && f.Select (item) || (f.S.Child?.Select (item) ?? false));
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem> ();

		public void Clear ()
		{
			foreach (var i in Items)
				i.ActionView?.Detach ();
			Items.Clear ();
		}

		// An item goes with its submenu's items.
		public void RemoveItem (int id) => Items.RemoveAll (i => i.ItemId == id || i.Parent?.ItemId == id);
		public IMenuItem FindItem (int id) => Items.Find (i => i.ItemId == id);
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		internal string Title, ShowAs;
		internal bool Visible = true;
		internal View ActionView;
		internal MenuItem Parent;
	}

	// Shared preferences, kept in a JSON file (Phone.PrefsFile, else $STANDIN_PREFS, else a file
	// named after the package in the temp folder).
	internal sealed class Prefs : ISharedPreferences
	{
		internal static readonly Prefs Default = new Prefs ();
		Dictionary<string, object> data;
		string loadedFrom;

		internal static string FileName => Phone.PrefsFile ?? System.Environment.GetEnvironmentVariable ("STANDIN_PREFS") ?? Path.Combine (Path.GetTempPath (), Sys.PackageName + ".prefs.json");

		Dictionary<string, object> Data {
			get {
				var f = FileName;
				if (data != null && loadedFrom == f)
					return data;
				loadedFrom = f;
				data = new Dictionary<string, object> ();
				// Every number in the file is read back as an int, and the editor has no PutFloat,
				// PutLong or PutStringSet, so floats, longs and string sets that Android's shared
				// preferences keep are not supported.
				if (File.Exists (f))
					foreach (var p in JsonDocument.Parse (File.ReadAllText (f)).RootElement.EnumerateObject ())
						data [p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString () : p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32 () : (object)p.Value.GetBoolean ();
				return data;
			}
		}

		internal void Forget () { lock (this) data = null; }
		internal bool Has (string key) { lock (this) return Data.ContainsKey (key); }
		public string GetString (string key, string defValue) { lock (this) return Data.TryGetValue (key, out var v) ? (string)v : defValue; }
		public int GetInt (string key, int defValue) { lock (this) return Data.TryGetValue (key, out var v) ? (int)v : defValue; }
		public bool GetBoolean (string key, bool defValue) { lock (this) return Data.TryGetValue (key, out var v) ? (bool)v : defValue; }
		public ISharedPreferencesEditor Edit () => new Editor ();

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly List<(string Key, object Value)> changes = new List<(string, object)> ();

			public ISharedPreferencesEditor PutString (string key, string value) { changes.Add ((key, value)); return this; }
			public ISharedPreferencesEditor PutInt (string key, int value) { changes.Add ((key, value)); return this; }
			public ISharedPreferencesEditor PutBoolean (string key, bool value) { changes.Add ((key, value)); return this; }
			public ISharedPreferencesEditor Remove (string key) { changes.Add ((key, null)); return this; }

			public bool Commit ()
			{
				lock (Default) {
					var d = Default.Data;
					foreach (var (k, v) in changes)
						if (v == null)
							d.Remove (k);
						else
							d [k] = v;
					Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (Default.loadedFrom)));
					File.WriteAllText (Default.loadedFrom, JsonSerializer.Serialize (d));
				}
				return true;
			}
		}
	}
}
