/*
 * Lets a user edit one shift's punch logs in a list and send every change to the server in a
 * single bulk call. The time picker and delete handlers are wired to the adapter's events. They
 * change the shift's logs in place and record each change as a TimecardLogBulkEditVM in a pending
 * list. New punches get placeholder ids, so a later edit updates their pending entry instead of
 * adding another. The confirm menu item appears only while that list has entries, and each handler
 * invalidates the menu so it is rebuilt.
 */
using System;
using Android.OS;
using Android.Widget;
using PelriTra;
using Android.Views;
using Android.App;
using System.Collections.Generic;
using Selmevik.WebClient;

namespace DaltaRex.Fragments
{
	public class DetailedTimecardEditFragment : DaltaRex.Fragments.BaseFragment
	{
		#region Private Properties

		private ShiftRowVM _shift;
		/// <summary>
		/// Pending edits in the order they were made; its count also decides whether the confirm
		/// menu item is shown.
		/// </summary>
		private List<TimecardLogBulkEditVM> _listLogBulk;
		private readonly string _userID;
		private ListView _listPunchs;
		private DaltaRex.Adapters.TimecardEditAdapter _adapter;
		private DateTime _defaultTime;
		int _period;

		string _employeeName;

		/// <summary>
		/// Placeholder ids for punches that have no server id yet; a log holding one has its
		/// pending Add entry found by shift identificator plus this id.
		/// </summary>
		private const string _NEW_TIME_IN = "newTimeIn";
		private const string _NEW_TIME_OUT = "newTimeOut";
		#endregion

		#region Constructor

		public DetailedTimecardEditFragment (ShiftRowVM shift, string userId, int period, string employeeName)
		{
			_employeeName = employeeName;
			_shift = shift;
			_userID = userId;
			_listLogBulk = new List<TimecardLogBulkEditVM> ();
			_period = period;
		}

		#endregion

		#region Fragment Methods

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			View view = inflater.Inflate (Resource.Layout.fragmentDetailedTimecardEdit, null);

			_listPunchs = view.FindViewById<ListView> (Resource.Id.listPunchs);
			_adapter = new Adapters.TimecardEditAdapter (this.MyActivity, _shift.Logs);
			_adapter._LogSelectedIn += SelectTimeIn;
			_adapter._LogSelectedOut += SelecteTimeOut;
			_adapter._LogToDelete += DeleteLog;

			_listPunchs.Adapter = _adapter;

			// New logs and punches without a stored time take their date from this value.
			_defaultTime = SelectDefaultTime ();

			SetHasOptionsMenu (true);
			AddFragmentToGoBack (new DetailedTimecardFragment(_period,_userID, _employeeName));
			// DateTime.Parse throws if StartDate is not a parsable date.
			this.MyActivity.SupportActionBar.Title = DateTime.Parse (_shift.StartDate).ToString ("MMMM dd yyyy");

			return view;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Uses the first log whose TimeIn parses; with no parsable log this returns Now.
		/// </summary>
		DateTime SelectDefaultTime ()
		{
			var _defaultTime = DateTime.Now;
			DateTime timeIn;
			foreach (var log in _shift.Logs) {
				if (DateTime.TryParse (log.TimeIn, out timeIn)) {
					return timeIn;
				}
			}
			return _defaultTime;
		}

		async System.Threading.Tasks.Task SaveTimecardBulk (TimecardLogBulkEditVM[] logsBulk)
		{
			try {
				ShowLoading (true);
				// The finally block runs even after an exception, so going back depends only on
				// Utilities.IsOkRequest and not on whether this await succeeded.
				await MelroRia.Client.PostTimecardEditAsync (logsBulk);
				// Pending edits are dropped only when ShowStatusMessage returns true; otherwise
				// they stay and can be sent again.
				if (this.MyActivity.ShowStatusMessage ()) {
					_listLogBulk.Clear ();
				}
			} catch (Exception ec) {
				System.ECExceptionManager.ECPrintException (ec, this.Context);
			} finally {
				ShowLoading (false);
				if (Utilities.IsOkRequest) {
					MyActivity.OnBackPressed ();
				}
			}

		}

		#endregion

		#region Event handlers

		#region Fragment event handlers

		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater)
		{
			menu.Clear ();
			inflater.Inflate (Resource.Menu.top_timecard_detail_edit_fragment_menu, menu);
			// With no pending edits the confirm item is removed; it appears only after a handler
			// adds to _listLogBulk and invalidates the menu.
			if (_listLogBulk.Count == 0) {
				menu.RemoveItem (Resource.Id.menu_ok_edit);
			}
			base.OnCreateOptionsMenu (menu, inflater);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == Resource.Id.menu_add_log) {
				// A new log sits at midnight of the default day with placeholder times and no ids,
				// so nothing is queued for it until a punch time is picked.
				var _date = new DateTime (_defaultTime.Year, _defaultTime.Month, _defaultTime.Day, 0, 0, 0);
				TimeCardLogVM newLog = new TimeCardLogVM () {
					TimeIn = "00:00 00",
					TimeOut = "00:00 00",
					Date = _date.ToString ()
				};

				_shift.Logs.Add (newLog);
				_adapter.NotifyDataSetChanged ();
			}

			if (item.ItemId == Resource.Id.menu_ok_edit) {
				if (_listLogBulk.Count > 0) {
					this.MyActivity.RunOnUiThread (() => {
						// The task is not awaited; errors are handled inside SaveTimecardBulk.
						// ToArray sends a copy, so later edits to the list do not change this
						// request.
						SaveTimecardBulk (_listLogBulk.ToArray ());
					});
				}
			}
			return base.OnOptionsItemSelected (item);
		}

		#endregion

		#region listViewItems event handlers

		void SelectTimeIn (int logId)
		{
			var logIn = _shift.Logs.Find (x => x.Identificator == logId);
			if (logIn == null) {
				return;
			}

			// The picker opens at midnight of the default day for a punch without an id, or at the
			// log's current TimeIn otherwise; that day also becomes the date of the picked time.
			var _date = new DateTime (_defaultTime.Year, _defaultTime.Month, _defaultTime.Day, 0, 0, 0);
			if (!string.IsNullOrEmpty (logIn.IdTimeIn)) {
				_date = DateTime.Parse (logIn.TimeIn);
			}

			new TimePickerDialog (Context, (o, timeSetEvenArgs) => {
				int hour = timeSetEvenArgs.HourOfDay;
				int minute = timeSetEvenArgs.Minute;
				var _newDate = new DateTime (_date.Year, _date.Month, _date.Day, hour, minute, 0);

				// A punch already marked new gets its pending Add entry updated in place rather
				// than a second entry.
				if (logIn.IdTimeIn == _NEW_TIME_IN) {
					var _log = _listLogBulk.Find (x => x.ShiftIdentificator == logIn.Identificator && x.LogId == _NEW_TIME_IN);
					if (_log != null) {
						_log.LogDate1970 = _newDate.ToMls1970 ();
					}
				} else {
					// On the first edit of an empty punch, marking it new makes the entry below an
					// Add; an existing server id makes it an Update. Each further edit of an
					// existing punch adds another Update.
					if (string.IsNullOrEmpty (logIn.IdTimeIn)) {
						logIn.IdTimeIn = _NEW_TIME_IN;
					}
					_listLogBulk.Add (new TimecardLogBulkEditVM () {
						ShiftIdentificator = logIn.Identificator,
						LogId = logIn.IdTimeIn,
						LogDate1970 = _newDate.ToMls1970 (),
						OperationType = logIn.IdTimeIn == _NEW_TIME_IN ? (int)ENLogType.Add : (int)ENLogType.Update,
						UserId = _userID != null ? _userID : Globals.LoggedInUserData.EmployeeID
					});
				}

				// Storing the picked time on the log lets the adapter show it and makes a later
				// picker open at it.
				logIn.TimeIn = _newDate.ToString ();
				_adapter.NotifyDataSetChanged ();
				MyActivity.InvalidateOptionsMenu ();
			}
				, _date.Hour, _date.Minute, false).Show ();
		}

		void SelecteTimeOut (int logId)
		{
			var logOut = _shift.Logs.Find (x => x.Identificator == logId);
			// A time out is accepted only once the log has a time in, whether stored or marked
			// new; the rest mirrors SelectTimeIn with the TimeOut fields.
			if (logOut == null || string.IsNullOrEmpty(logOut.IdTimeIn)) {
				return;
			}
			
			var _date = new DateTime (_defaultTime.Year, _defaultTime.Month, _defaultTime.Day, 0, 0, 0);
			if (!string.IsNullOrEmpty (logOut.IdTimeOut)) {
				_date = DateTime.Parse (logOut.TimeOut);
			}
			
			new TimePickerDialog (Context, (o, timeSetEvenArgs) => {
				int hour = timeSetEvenArgs.HourOfDay;
				int minute = timeSetEvenArgs.Minute;
				var _newDate = new DateTime (_date.Year, _date.Month, _date.Day, hour, minute, 0);

				if (logOut.IdTimeOut == _NEW_TIME_OUT) {
					var _log = _listLogBulk.Find (x => x.ShiftIdentificator == logOut.Identificator && x.LogId == _NEW_TIME_OUT);
					if (_log != null) {
						_log.LogDate1970 = _newDate.ToMls1970 ();
					}
				} else {
					if (string.IsNullOrEmpty (logOut.IdTimeOut)) {
						logOut.IdTimeOut = _NEW_TIME_OUT;
					}
					_listLogBulk.Add (new TimecardLogBulkEditVM () {
						ShiftIdentificator = logOut.Identificator,
						LogId = logOut.IdTimeOut,
						LogDate1970 = _newDate.ToMls1970 (),
						OperationType = logOut.IdTimeOut == _NEW_TIME_OUT ? (int)ENLogType.Add : (int)ENLogType.Update,
						UserId = _userID != null ? _userID : Globals.LoggedInUserData.EmployeeID
					});
				}

				logOut.TimeOut = _newDate.ToString ();
				_adapter.NotifyDataSetChanged ();
				MyActivity.InvalidateOptionsMenu ();
			}
				, _date.Hour, _date.Minute, false).Show ();
		}

		void DeleteLog (int idLog)
		{
			var _log = _shift.Logs.Find (x => x.Identificator == idLog);
			if (_log == null) {
				return;
			}
			// Pending entries for this log are removed first, so deleting a log that was never
			// sent queues nothing. Delete entries are then added only for punches with server ids.
			_listLogBulk.RemoveAll (x => x.ShiftIdentificator == _log.Identificator);

			if (!string.IsNullOrEmpty (_log.IdTimeIn) && _log.IdTimeIn != _NEW_TIME_IN) {
				_listLogBulk.Add (new TimecardLogBulkEditVM () {
					LogId = _log.IdTimeIn,
					OperationType = (int)ENLogType.Delete,
					UserId = _userID != null ? _userID : Globals.LoggedInUserData.EmployeeID
				});
			}

			if (!string.IsNullOrEmpty (_log.IdTimeOut) && _log.IdTimeOut != _NEW_TIME_OUT) {
				_listLogBulk.Add (new TimecardLogBulkEditVM () {
					LogId = _log.IdTimeOut,
					OperationType = (int)ENLogType.Delete,
					UserId = _userID != null ? _userID : Globals.LoggedInUserData.EmployeeID
				});
			}

			_shift.Logs.Remove (_log);
			_adapter.NotifyDataSetChanged ();
			MyActivity.InvalidateOptionsMenu ();
		}

		string DateToString (DateTime time)
		{
			// Gives a 12-hour time with AM/PM; for example, 14:05 gives "02:05 PM" in an English
			// culture.
			return time.ToString ("hh:mm tt");
		}

		#endregion

		#endregion
	}
}
