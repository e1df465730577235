// Stand-in of the Android API (Mono.Android): Android.App and Android.Preferences. The life cycle
// (create, start, resume, pause, finish, results) is run by Android.StandIn.Sys on the one UI thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Activity : Context
	{
		internal readonly ViewGroup Decor;
		internal readonly FragHost Support, Platform;
		internal Menu OptionsMenu;
		internal bool HasActionBar, Resumed, NoHistory, MenuQueued, MenuShown;
		internal View Focused;
		internal Activity Caller;
		internal int RequestCode = -1;
		internal IFrag Requester, resultTarget;
		internal Result ResultCode;
		internal Intent ResultData;

		public Activity ()
		{
			Decor = new ViewGroup (this) { Id = Android.Resource.Id.Content };
			Support = new FragHost (this, null);
			Platform = new FragHost (this, null);
		}

		public Intent Intent { get; internal set; }
		public bool IsFinishing { get; internal set; }
		public string Title { get; set; }
		public LayoutInflater LayoutInflater => new LayoutInflater (this, null);
		public MenuInflater MenuInflater => new MenuInflater (this);
		public FragmentManager FragmentManager => Platform.App;
		public View CurrentFocus => Focused;

		protected virtual void OnCreate (Bundle savedInstanceState) { }
		protected virtual void OnStart () { }
		protected virtual void OnResume () { }
		protected virtual void OnPause () { }
		protected virtual void OnStop () { }
		protected virtual void OnDestroy () { }
		protected virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) => resultTarget?.Result (requestCode, (int)resultCode, data);
		public virtual bool OnCreateOptionsMenu (IMenu menu) => true;
		public virtual bool OnOptionsItemSelected (IMenuItem item) => false;

		public virtual void OnBackPressed ()
		{
			if (!Support.Pop () && !Platform.Pop ())
				Finish ();
		}

		public void SetContentView (int layoutResID)
		{
			Decor.RemoveAllViews ();
			Decor.AddView (Res.Inflate (layoutResID, this, null));
		}

		public View FindViewById (int id) => Decor.FindViewById (id);
		public T FindViewById<T> (int id) where T : View => Decor.FindViewById<T> (id);
		public void Finish () => Sys.Finish (this);
		public void SetResult (Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
		/// <summary>
		/// nonRoot is ignored and true is always returned. The platform moves a non-root activity's
		/// task only when nonRoot is true, and returns false when it does not move it.
		/// </summary>
		public bool MoveTaskToBack (bool nonRoot) { Sys.Background = true; return true; }
		public void InvalidateOptionsMenu () => Sys.QueueMenu (this);

		public void RunOnUiThread (Action action)
		{
			if (Looper.Main.OnThread)
				action ();
			else
				Looper.Main.Post (action);
		}

		/// <summary>
		/// OnCreate always gets null here, unlike the platform, which passes the saved Bundle when
		/// an activity is recreated.
		/// </summary>
		internal void Create () => OnCreate (null);

		internal void Begin ()
		{
			OnStart ();
			Resumed = true;
			OnResume ();
			Support.Resume ();
			Platform.Resume ();
		}

		internal void Pause ()
		{
			if (!Resumed)
				return;
			Resumed = false;
			Support.Pause ();
			Platform.Pause ();
			OnPause ();
			OnStop ();
		}

		internal void Destroy ()
		{
			Pause ();
			Support.Clear ();
			Platform.Clear ();
			OnDestroy ();
		}

		internal void Deliver (int requestCode, Result resultCode, Intent data, IFrag target)
		{
			resultTarget = target;
			try {
				OnActivityResult (requestCode, resultCode, data);
			} finally {
				resultTarget = null;
			}
		}
	}

	public class Application : Context
	{
		internal Application () { }
		public static Context Context { get; } = new Application ();
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal readonly Context Owner;
		internal string TitleText, MessageText;
		internal View Custom;
		internal string[] Items;
		internal bool[] Checks;
		internal EventHandler<DialogClickEventArgs> ItemClick;
		internal IDialogInterfaceOnMultiChoiceClickListener MultiClick;
		internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)> ();
		internal ViewGroup Window;

		internal Dialog (Context context) { Owner = context; }

		public event EventHandler DismissEvent;

		public void Show ()
		{
			if (Window == null) {
				Window = new ViewGroup (Owner);
				if (TitleText != null)
					Window.AddView (new TextView (Owner) { Id = Android.Resource.Id.Title, Text = TitleText });
				if (MessageText != null)
					Window.AddView (new TextView (Owner) { Id = Android.Resource.Id.Message, Text = MessageText });
				if (Custom != null)
					Window.AddView (Custom);
			}
			Sys.ShowDialog (this);
		}

		public View FindViewById (int id) => Window?.FindViewById (id);

		internal void SetButton (int which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.RemoveAll (b => b.Which == which);
			Buttons.Add ((which, text, handler));
		}

		internal void Dismiss ()
		{
			if (Sys.Dialogs.Remove (this))
				DismissEvent?.Invoke (this, EventArgs.Empty);
		}

		internal void Press (int which)
		{
			var b = Buttons.Find (x => x.Which == which);
			b.Handler?.Invoke (this, new DialogClickEventArgs (which));
			Dismiss ();
		}

		internal void Pick (int index)
		{
			if (Items == null || index < 0 || index >= Items.Length)
				throw new PhoneException ($"the dialog has no item {index}");
			if (MultiClick != null) {
				Checks [index] = !Checks [index];
				MultiClick.OnClick (this, index, Checks [index]);
			} else {
				ItemClick?.Invoke (this, new DialogClickEventArgs (index));
				Dismiss ();
			}
		}
	}

	public class AlertDialog : Dialog
	{
		internal AlertDialog (Context context) : base (context) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d;

			public Builder (Context context) { d = new AlertDialog (context); }

			public Builder SetTitle (string title) { d.TitleText = title; return this; }
			public Builder SetMessage (string message) { d.MessageText = message; return this; }
			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton (-1, text, handler); return this; }
			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton (-2, text, handler); return this; }
			public Builder SetView (View view) { d.Custom = view; return this; }
			public Builder SetItems (string[] items, EventHandler<DialogClickEventArgs> handler) { d.Items = items; d.ItemClick = handler; return this; }

			public Builder SetMultiChoiceItems (string[] items, bool[] checkedItems, IDialogInterfaceOnMultiChoiceClickListener listener)
			{
				d.Items = items;
				d.Checks = checkedItems ?? new bool [items.Length];
				d.MultiClick = listener;
				return this;
			}

			/// <summary>
			/// Every call returns the same dialog, unlike the platform's Builder.create, which
			/// makes a new AlertDialog each time.
			/// </summary>
			public AlertDialog Create () => d;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		Action<int, int, int> set;

		public DatePickerDialog (Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : this (context, year, monthOfYear, dayOfMonth)
		{
			set = (y, m, d) => listener?.OnDateSet (DatePicker, y, m, d);
		}

		public DatePickerDialog (Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : this (context, year, monthOfYear, dayOfMonth)
		{
			set = (y, m, d) => callBack?.Invoke (this, new DateSetEventArgs (y, m, d));
		}

		DatePickerDialog (Context context, int year, int monthOfYear, int dayOfMonth) : base (context)
		{
			// Like the platform's calendar, a month or day out of range rolls over.
			DatePicker = new DatePicker (context) { DateTime = new DateTime (year, 1, 1).AddMonths (monthOfYear).AddDays (dayOfMonth - 1) };
			Custom = DatePicker;
			SetButton (-1, "OK", (s, e) => set (DatePicker.DateTime.Year, DatePicker.DateTime.Month - 1, DatePicker.DateTime.Day));
			SetButton (-2, "Cancel", null);
		}

		public DatePicker DatePicker { get; }

		public interface IOnDateSetListener
		{
			void OnDateSet (DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs (int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
		}
	}

	public class TimePickerDialog : AlertDialog
	{
		internal int Hour, Minute;

		/// <summary>
		/// is24HourView is ignored here; the platform uses it to choose the picker's display
		/// format.
		/// </summary>
		public TimePickerDialog (Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base (context)
		{
			Hour = hourOfDay;
			Minute = minute;
			SetButton (-1, "OK", (s, e) => callBack?.Invoke (this, new TimeSetEventArgs (Hour, Minute)));
			SetButton (-2, "Cancel", null);
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs (int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	public class Fragment : Java.Lang.Object, IFrag
	{
		readonly FragState state = new FragState ();

		public Activity Activity => state.Activity;
		public virtual void OnCreate (Bundle savedInstanceState) { }
		internal virtual View CreateView (LayoutInflater inflater, ViewGroup container) => null;

		FragState IFrag.S => state;
		View IFrag.Create (LayoutInflater inflater, ViewGroup container) { OnCreate (null); return CreateView (inflater, container); }
		void IFrag.Created () { }
		void IFrag.Resume () { }
		void IFrag.Pause () { }
		void IFrag.Destroy () { }
		void IFrag.Menu (IMenu menu, MenuInflater inflater) { }
		bool IFrag.Select (IMenuItem item) => false;
		void IFrag.Result (int requestCode, int resultCode, Intent data) { }
	}

	public class DialogFragment : Fragment
	{
		public virtual Dialog OnCreateDialog (Bundle savedInstanceState) => new Dialog (Activity);

		public void Show (FragmentManager manager, string tag)
		{
			((IFrag)this).S.Activity = manager.Host.Owner;
			// The tag is ignored, and the dialog is shown directly without adding the fragment to
			// the manager, unlike the platform's DialogFragment.show.
			OnCreateDialog (null).Show ();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly FragHost Host;
		internal FragmentManager (FragHost host) { Host = host; }
		public FragmentTransaction BeginTransaction () => new FragmentTransaction (Host);
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragHost host;
		readonly List<FragOp> ops = new List<FragOp> ();

		internal FragmentTransaction (FragHost host) { this.host = host; }

		public FragmentTransaction Replace (int containerViewId, Fragment fragment) { ops.Add (new FragOp ('r', fragment, containerViewId)); return this; }
		public int Commit () => host.Commit (ops, false);
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		internal readonly Intent Intent;
		internal readonly bool Broadcast;
		internal readonly int Code;

		PendingIntent (Intent intent, bool broadcast, int code) { Intent = intent; Broadcast = broadcast; Code = code; }

		/// <summary>
		/// The flags are ignored here. On the platform, UpdateCurrent replaces the extras of a
		/// matching pending intent and CancelCurrent cancels it first.
		/// </summary>
		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent (intent, true, requestCode);
		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent (intent, false, requestCode);

		internal bool Same (PendingIntent p) => p.Broadcast == Broadcast && p.Code == Code && p.Intent.Component == Intent.Component && p.Intent.Action == Intent.Action;
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 134217728,
		CancelCurrent = 268435456,
	}

	public class AlarmManager : Java.Lang.Object
	{
		internal AlarmManager () { }
		/// <summary>
		/// The alarm type is ignored here, while the platform reads triggerAtMillis according to
		/// it, for ElapsedRealtime as time since boot.
		/// </summary>
		public void Set (AlarmType type, long triggerAtMillis, PendingIntent operation) => Sys.SetAlarm (triggerAtMillis, operation);
	}

	public enum AlarmType
	{
		ElapsedRealtime = 3,
	}

	public class Notification : Java.Lang.Object
	{
		internal string TitleText, Text;
		internal PendingIntent ContentIntent;

		public NotificationFlags Flags { get; set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification ();

			public Builder (Context context) { }

			public Builder SetContentTitle (string title) { n.TitleText = title; return this; }
			public Builder SetContentText (string text) { n.Text = text; return this; }
			/// <summary>
			/// The icon and the defaults are dropped here. On the platform, a notification without
			/// a small icon is rejected.
			/// </summary>
			public Builder SetSmallIcon (int icon) => this;
			public Builder SetDefaults (NotificationDefaults defaults) => this;
			public Builder SetContentIntent (PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Notification Build () => n;
		}
	}

	[Flags]
	public enum NotificationDefaults
	{
		All = -1,
	}

	[Flags]
	public enum NotificationFlags
	{
		AutoCancel = 16,
	}

	public class NotificationManager : Java.Lang.Object
	{
		static readonly NotificationManager instance = new NotificationManager ();

		NotificationManager () { }

		public static NotificationManager FromContext (Context context) => instance;
		public void Notify (int id, Notification notification) => Sys.Notify (id, notification);
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public bool NoHistory { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string[] Categories { get; set; }
	}
}

namespace Android.Preferences
{
	public sealed class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences (Context context) => Prefs.Default;
	}

	// The screen shows each preference of the XML as a view bound to its key.
	public class PreferenceFragment : Android.App.Fragment
	{
		System.Xml.Linq.XElement screen;

		public void AddPreferencesFromResource (int preferencesResId) { screen = Res.Load ("Xml", preferencesResId); }
		internal override View CreateView (LayoutInflater inflater, ViewGroup container) => Res.Preferences (screen, Activity);
	}
}
