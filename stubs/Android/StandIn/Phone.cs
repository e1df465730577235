// Part of the Android stand-in: the touch screen. The phone example and the tests drive the app
// through this class: each call runs on the app's UI thread and then waits until the app is idle.
// Views are named by their Resource.Id name ("name#2" is the third visible view of that name); a view
// without an id, by its type ("EditText").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
	public static class Phone
	{
		// The shared preferences file; null: $STANDIN_PREFS, else <temp>/<package>.prefs.json.
		public static string PrefsFile { get; set; }
		// How long each call waits for the app to be idle, in milliseconds.
		public static int Timeout { get; set; } = 30000;

		// Starts the app afresh (closing what runs) at the manifest's launcher activity.
		// Without an assembly, the app is looked up from the manifest in the output folder.
		public static void Start (Assembly app = null) => Do (() => {
			Sys.Init (app);
			Sys.Reset ();
			Sys.Start (new Intent (Application.Context, Sys.Launcher), Application.Context, -1, null);
		});

		public static void Tap (string id) => Do (() => Enabled (id).PerformClick ());
		// Presses and holds the view until the app is idle, then lets go.
		public static void LongTap (string id)
		{
			View v = null;
			Do (() => (v = Enabled (id)).PerformLongClick ());
			Ui (() => v.Pressed = false);
		}

		// Types the text into a text box (replacing its text); a final "\n" presses Enter. On a
		// menu item with a search box, submits the text as the query.
		public static void Type (string id, string text) => Do (() => {
			var enter = text.EndsWith ("\n");
			text = enter ? text.Substring (0, text.Length - 1) : text;
			if (!Views (id).Any () && MenuItem (id)?.ActionView is SearchView search) {
				search.Submit (text);
				return;
			}
			var box = Enabled (id) as TextView ?? throw new PhoneException ($"'{id}' is not a text box");
			Sys.Focus (box);
			box.Text = text;
			if (enter)
				box.Enter ();
		});

		public static void Check (string id, bool on) => Do (() => {
			var v = Enabled (id);
			if (v is CompoundButton b)
				b.Checked = on;
			else if (v is CheckedTextView c && c.ParentView is ListView l) {
				if (c.Checked != on)
					l.Pick (l.Rows.IndexOf (c), false);
			} else if (v is CheckedTextView t)
				t.Checked = on;
			else
				throw new PhoneException ($"'{id}' cannot be checked");
		});

		// Pulls a swipe-to-refresh view down.
		public static void Pull (string id) => Do (() => (Enabled (id) as SwipeRefreshLayout ?? throw new PhoneException ($"'{id}' is not a refresh view")).Pull ());

		public static void PickRow (string listId, int index) => Do (() => List (listId).Pick (index, false));
		public static void LongPickRow (string listId, int index) => Do (() => List (listId).Pick (index, true));

		// Chooses an options-menu item by id name or title; "home" is the action bar's up arrow.
		// With no name, presses the menu key (where there is no action bar, the menu is made; nothing chosen).
		public static void Menu (string itemId) => Do (() => {
			var a = Activity ?? throw new PhoneException ("no activity is shown");
			if (itemId == "home" || itemId == "up") {
				Sys.SelectMenu (a, new MenuItem { ItemId = Android.Resource.Id.Home });
				return;
			}
			if (!a.HasActionBar)
				Sys.BuildMenu (a);
			if (string.IsNullOrEmpty (itemId))
				return;
			Sys.SelectMenu (a, MenuItem (itemId) ?? throw new PhoneException ($"no menu item '{itemId}'"));
		});

		// Picks the list row (in the drawer or elsewhere) that shows the text.
		public static void Drawer (string itemText) => Do (() => {
			foreach (var l in Visible (Root ()).OfType<ListView> ()) {
				l.Layout ();
				var i = l.Rows.FindIndex (r => Visible (r).OfType<TextView> ().Any (t => Same (t.Text, itemText)));
				if (i >= 0) {
					l.Pick (i, false);
					return;
				}
			}
			throw new PhoneException ($"no list row shows '{itemText}'");
		});

		// A dialog button by "positive", "negative", "neutral" or its text.
		public static void DialogButton (string which) => Do (() => {
			var d = OpenDialog;
			int w = which == "positive" ? -1 : which == "negative" ? -2 : which == "neutral" ? -3 : d.Buttons.FirstOrDefault (b => Same (b.Text, which)).Which;
			if (!d.Buttons.Any (b => b.Which == w))
				throw new PhoneException ($"the dialog has no button '{which}'");
			d.Press (w);
		});

		public static void DialogItem (int index) => Do (() => OpenDialog.Pick (index));
		public static void DialogItem (string text) => Do (() => OpenDialog.Pick (Array.FindIndex (OpenDialog.Items ?? new string[0], i => Same (i, text))));

		// Sets the date of a date dialog (month 1-12) and presses OK.
		public static void DialogDate (int year, int month, int day) => Do (() => {
			var d = OpenDialog as DatePickerDialog ?? throw new PhoneException ("the dialog is not a date dialog");
			d.DatePicker.DateTime = new DateTime (year, month, day);
			d.Press (-1);
		});

		public static void DialogTime (int hour, int minute) => Do (() => {
			var d = OpenDialog as TimePickerDialog ?? throw new PhoneException ("the dialog is not a time dialog");
			d.Hour = hour;
			d.Minute = minute;
			d.Press (-1);
		});

		public static void DialogNumber (string id, int value) => Do (() => {
			var n = Enabled (id) as NumberPicker ?? throw new PhoneException ($"'{id}' is not a number picker");
			n.Value = Math.Max (n.MinValue, Math.Min (n.MaxValue, value));
		});

		public static void SnackbarAction () => Do (() => {
			var s = Sys.Snack ?? throw new PhoneException ("no snackbar is shown");
			Sys.Snack = null;
			s.Action?.Invoke (s.View);
		});

		// Back closes an open dialog, else goes to the activity.
		public static void Back () => Do (() => {
			if (Sys.Dialogs.Count > 0)
				Sys.Dialogs.Last ().Dismiss ();
			else
				(Activity ?? throw new PhoneException ("no activity is shown")).OnBackPressed ();
		});

		public static void SetLocation (double latitude, double longitude) { Device.Latitude = latitude; Device.Longitude = longitude; }
		public static void SetDeviceId (string id) { Device.Id = id; }

		// Fires the earliest pending alarm: its broadcast goes to the app's receiver.
		public static void FireAlarm () => Do (() => {
			var a = Sys.Alarms.OrderBy (x => x.When).FirstOrDefault ();
			if (a.P == null)
				throw new PhoneException ("no alarm is set");
			Sys.Alarms.Remove (a);
			Sys.Deliver (a.P);
		});

		// Taps the latest notification: its activity starts.
		public static void TapNotification () => Do (() => {
			if (Sys.Notes.Count == 0)
				throw new PhoneException ("no notification is shown");
			var n = Sys.Notes.Last ();
			if ((n.N.Flags & NotificationFlags.AutoCancel) != 0)
				Sys.Notes.Remove (n);
			if (n.N.ContentIntent != null)
				Sys.Deliver (n.N.ContentIntent);
		});

		// Opens a link as a browser would: the app's activity whose intent filter takes it, or
		// an outside app.
		public static void OpenLink (string url) => Do (() => Sys.Start (new Intent (Intent.ActionView, Android.Net.Uri.Parse (url)), (Context)Activity ?? Application.Context, -1, null));

		// Waits until the UI thread has nothing queued and no async-void work of the app runs.
		public static bool WaitIdle (int timeoutMs = -1)
		{
			if (Looper.Main.OnThread)
				return Looper.Main.Idle;
			var until = Environment.TickCount64 + (timeoutMs < 0 ? Timeout : timeoutMs);
			for (var calm = 0; Environment.TickCount64 < until; Thread.Sleep (10))
				if (!Looper.Main.Idle)
					calm = 0;
				else if (++calm == 5)
					return true;
			return false;
		}

		// Queries for tests (they wait for nothing).
		public static Activity Activity => Sys.Top;
		public static IReadOnlyList<object> Fragments => Ui (() => Fragments1 (Sys.Top?.Support).Concat (Fragments1 (Sys.Top?.Platform)).ToList ());
		public static View Find (string id) => Ui (() => Views (id).FirstOrDefault ());
		public static string Text (string id) => Ui (() => (Views (id).FirstOrDefault () as TextView)?.Text);
		public static (string Title, string Message, string[] Buttons, string[] Items) Dialog => Ui (() => {
			var d = Sys.Dialogs.LastOrDefault ();
			return d == null ? default : (d.TitleText, d.MessageText, d.Buttons.Select (b => b.Text).ToArray (), d.Items);
		});
		public static string Snackbar => Sys.Snack?.Text;
		public static IReadOnlyList<string> OpenedOutside => Ui (() => Sys.Outside.ToList ());
		public static IReadOnlyList<string> Problems { get { lock (Sys.Problems) return Sys.Problems.ToList (); } }
		public static IReadOnlyList<Exception> Crashes { get { lock (Sys.Problems) return Sys.Crashes.ToList (); } }
		public static void Run (Action action) => Do (action);

		static IEnumerable<object> Fragments1 (FragHost h) => h == null ? Enumerable.Empty<object> () : h.Frags.SelectMany (f => new object[] { f }.Concat (Fragments1 (f.S.Child)));

		// The screen as text.
		public static string Describe () => Ui (() => {
			var sb = new StringBuilder ();
			var a = Sys.Top;
			if (a == null)
				sb.AppendLine ("(no activity: the app is closed)");
			else {
				sb.Append ("activity ").Append (a.GetType ().FullName);
				if (a.Title != null)
					sb.Append (" \"").Append (a.Title).Append ('"');
				sb.AppendLine (Sys.Background ? " (moved to the background)" : "");
				DescribeFragments (a.Support, sb, 1);
				DescribeFragments (a.Platform, sb, 1);
				foreach (var v in a.Decor.Children)
					DescribeView (v, sb, 1);
				if ((a as Android.Support.V7.App.AppCompatActivity)?.Bar?.Up == true)
					sb.AppendLine ("up arrow: home");
				if (a.MenuShown && a.OptionsMenu?.Items.Any (i => i.Visible) == true)
					sb.AppendLine ("menu: " + string.Join (", ", a.OptionsMenu.Items.Where (i => i.Visible).Select (i => $"{Res.IdName (i.ItemId) ?? "-"} \"{i.Title}\"")));
			}
			var d = Sys.Dialogs.LastOrDefault ();
			if (d != null) {
				sb.AppendLine ($"dialog \"{d.TitleText}\"" + (d.MessageText == null ? "" : $": {d.MessageText}"));
				if (d is TimePickerDialog t)
					sb.AppendLine ($"  time {t.Hour:00}:{t.Minute:00}");
				if (d.Custom != null)
					DescribeView (d.Custom, sb, 1);
				for (var i = 0; i < (d.Items?.Length ?? 0); i++)
					sb.AppendLine ($"  item {i}{(d.Checks == null ? "" : d.Checks [i] ? " [x]" : " [ ]")} \"{d.Items [i]}\"");
				foreach (var b in d.Buttons)
					sb.AppendLine ($"  button {(b.Which == -1 ? "positive" : b.Which == -2 ? "negative" : "neutral")} \"{b.Text}\"");
			}
			if (Sys.Snack != null)
				sb.AppendLine ($"snackbar \"{Sys.Snack.Text}\" action \"{Sys.Snack.ActionText}\"");
			foreach (var (id, n) in Sys.Notes)
				sb.AppendLine ($"notification {id} \"{n.TitleText}\": {n.Text}");
			foreach (var (when, p) in Sys.Alarms)
				sb.AppendLine ($"alarm in {(when - Android.OS.SystemClock.ElapsedRealtime ()) / 1000} s for {p.Intent.Component?.Name ?? p.Intent.Action}");
			foreach (var u in Sys.Outside)
				sb.AppendLine ("opened outside: " + u);
			foreach (var p in Problems)
				sb.AppendLine ("! " + p);
			if (!Looper.Main.Idle)
				sb.AppendLine ("(busy)");
			return sb.ToString ().Replace ("\r", "");
		});

		static void DescribeFragments (FragHost h, StringBuilder sb, int depth)
		{
			foreach (var f in h?.Frags ?? new List<IFrag> ()) {
				sb.Append (' ', depth * 2).Append ("fragment ").Append (f.GetType ().FullName);
				sb.AppendLine (f.S.ContainerId > 0 ? " in " + Res.IdName (f.S.ContainerId) : "");
				DescribeFragments (f.S.Child, sb, depth + 1);
			}
		}

		static void DescribeView (View v, StringBuilder sb, int depth)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			if (v is ListView drawer && v.ParentView is DrawerLayout && v.ParentView.GetChildAt (0) != v) {
				drawer.Layout ();
				sb.Append (' ', depth * 2).AppendLine ("drawer: " + string.Join (", ", drawer.Rows.Select (r => $"\"{Visible (r).OfType<TextView> ().FirstOrDefault ()?.Text}\"")));
				return;
			}
			var name = (v.Id != -1 ? Res.IdName (v.Id) : null) ?? v.Name;
			var show = v.Show ();
			if (name != null || show != null || v is ListView || v.Image != 0) {
				sb.Append (' ', depth * 2).Append (name ?? "-").Append (' ').Append (v.Kind ?? v.GetType ().Name);
				if (show != null)
					sb.Append (' ').Append (show.Replace ("\n", "\\n"));
				if (v.Image != 0)
					sb.Append (" @drawable/").Append (Res.Name ("Drawable", v.Image));
				sb.AppendLine (v.Enabled ? "" : " (disabled)");
				depth++;
			}
			var rows = (v as ListView)?.Rows;
			foreach (var c in (v as ViewGroup)?.Children.ToArray () ?? new View[0]) {
				var row = rows?.IndexOf (c) ?? -1;
				if (row >= 0)
					sb.Append (' ', depth * 2).AppendLine ($"[{row}]");
				DescribeView (c, sb, row >= 0 ? depth + 1 : depth);
			}
		}

		// Helpers

		// A snackbar shows until the next touch.
		static void Do (Action action)
		{
			try {
				Ui (() => { Sys.Snack = null; action (); return 0; });
			} finally {
				WaitIdle ();
			}
		}

		static T Ui<T> (Func<T> f)
		{
			T result = default;
			PhoneException error = null;
			if (Looper.Main.OnThread)
				return f ();
			var done = new ManualResetEventSlim ();
			Looper.Main.Post (() => {
				try {
					result = f ();
				} catch (PhoneException e) {
					error = e;
				} finally {
					done.Set ();
				}
			});
			if (!done.Wait (Timeout))
				throw new PhoneException ("the app's UI thread does not answer");
			if (error != null)
				throw new PhoneException (error.Message);
			return result;
		}

		static bool Same (string a, string b) => string.Equals (a?.Trim (), b?.Trim (), StringComparison.OrdinalIgnoreCase);

		static Dialog OpenDialog => Sys.Dialogs.LastOrDefault () ?? throw new PhoneException ("no dialog is open");

		// While a dialog is open only the dialog can be touched.
		static View Root () => Sys.Dialogs.LastOrDefault ()?.Window ?? Sys.Top?.Decor ?? throw new PhoneException ("no activity is shown");

		static IEnumerable<View> Visible (View v)
		{
			if (v.Visibility != ViewStates.Visible)
				yield break;
			yield return v;
			foreach (var c in (v as ViewGroup)?.Children.ToArray () ?? new View[0])
				foreach (var x in Visible (c))
					yield return x;
		}

		static IEnumerable<View> Views (string id)
		{
			var at = id.LastIndexOf ('#');
			var skip = at > 0 && int.TryParse (id.Substring (at + 1), out var k) ? k : 0;
			var name = skip > 0 || at > 0 && id.Substring (at + 1) == "0" ? id.Substring (0, at) : id;
			var found = Visible (Root ()).Where (v => v.Name == name || v.Id != -1 && Res.Value ("Id", name) == v.Id || v.Id == -1 && v.Name == null && v.GetType ().Name == name).ToList ();
			return found.Skip (skip);
		}

		static View Enabled (string id)
		{
			var v = Views (id).FirstOrDefault () ?? throw new PhoneException ($"no visible view '{id}'");
			if (!v.Enabled)
				throw new PhoneException ($"'{id}' is disabled");
			return v;
		}

		static ListView List (string id) => Views (id).FirstOrDefault () as ListView ?? throw new PhoneException ($"no visible list '{id}'");

		static MenuItem MenuItem (string id) => Sys.Top?.OptionsMenu?.Items.FirstOrDefault (i => i.Visible && (i.ItemId != 0 && Res.Value ("Id", id) == i.ItemId || Same (i.Title, id)));
	}
}
