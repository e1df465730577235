/*
 * Records a time punch for one or more chosen employees at an editable date and time, optionally
 * tagged with a project or job code and a note, and posts it to the server. ClearSelection starts
 * the shown clock from the server's time, and a timer then advances it each minute until the user
 * picks a time by hand. Employees are picked in a separate activity whose result sets a flag, so
 * the next OnResume does not wipe the new selection. Changing the project or job code drops any
 * employee selection, because the employee picker is started with those values.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PelriTra;
using System.Timers;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selmevik.WebClient;
using PelriTra.DataProviders;

namespace DaltaRex.Fragments
{
	public class AddTimeFragment : BaseFragment
	{
		View _view;
		Button btnProjects;
		Button btnJobCodes;
		Button btnEmployees;
		Button btnAddTime;
		TextView lblDate;
		TextView lblTime;
		TextView lblAmPm;

		/// <summary>
		/// Null means no employees are chosen; btnAddTime_Click refuses to post while it is null.
		/// </summary>
		string[] selectedEmployessIDs;
		Timer timer;
		DateTime PunchTime;
		/// <summary>
		/// Wall-clock time of the last timer start or tick, used to correct PunchTime for timer
		/// drift.
		/// </summary>
		DateTime lastTime;
		JobCodeStruct jobCode;
		ProjectVM project;

		EditText txtNote;
		View layout_addtime;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			_view = inflater.Inflate (Resource.Layout.AddTimeFragment, null);

			lblDate = _view.FindViewById<TextView> (Resource.Id.AddTimeFragment_lblDateValue);
			lblTime = _view.FindViewById<TextView> (Resource.Id.AddTimeFragment_lblTimeValue);
			lblAmPm = _view.FindViewById<TextView> (Resource.Id.AddTimeFragment_lblAMPM);


			btnProjects = _view.FindViewById<Button> (Resource.Id.AddTimeFragment_btnProjects);
			btnJobCodes = _view.FindViewById<Button> (Resource.Id.AddTimeFragment_btnJobCodes);
			btnEmployees = _view.FindViewById<Button> (Resource.Id.AddTimeFragment_btnEmployees);
			btnAddTime = _view.FindViewById<Button> (Resource.Id.AddTimeFragment_btnAddTime);
			txtNote = _view.FindViewById<EditText> (Resource.Id.AddTimeFragment_txtNote);
			layout_addtime = _view.FindViewById (Resource.Id.layout_addtime);
			layout_addtime.Click += Layout_addtime_Click;
			lblDate.Click += btnDate_Click;
			lblTime.Click += btnTime_Click;
			lblAmPm.Click += btnTime_Click;
			btnEmployees.Click += btnEmployees_Click;
			btnJobCodes.Click += btnJobCodes_Click;
			btnAddTime.Click += btnAddTime_Click;
			btnProjects.Click += btnProjects_Click;
			this.MyActivity.SupportActionBar.SetTitle (Resource.String.AddTimeFragment_btnAddTime);

			// In project mode only the project button is shown; the job code button appears once a
			// project is picked.
			if (!Utilities.JobTrackingByProject) 
			{
				btnProjects.Visibility = ViewStates.Gone;
				btnJobCodes.Visibility = ViewStates.Visible;
			} 
			else 
			{
				btnProjects.Visibility = ViewStates.Visible;
				btnJobCodes.Visibility = ViewStates.Gone;
			}

			MyActivity.ShowLoading (false);
			// The form stays hidden behind the loading indicator until OnResume has fetched the
			// server time.
			layout_addtime.Visibility = ViewStates.Gone;
			ShowLoading (true);
			return _view;
		}

		void Layout_addtime_Click (object sender, EventArgs e)
		{
			HideKeyBoard ();
		}

		async void btnAddTime_Click (object sender, EventArgs e)
		{
			try
			{
				string note = txtNote.Text;
				if (selectedEmployessIDs == null)
				{
					ShowMessage (Resource.String.message_error, Resource.String.no_deplo_selected);
					return;
				}

				// Employees are checked first, then the note that the user's settings may require;
				// both checks return before loading is shown.
				if (Globals.LoggedInUserData.RequiredNoteSettings && string.IsNullOrEmpty (note))
				{
					ShowMessage (Resource.String.message_error, Resource.String.no_note);
					return;
				}

				MyActivity.ShowLoading (true);

				var AddTimeData = new AddTime ();
				// Milliseconds from 1970-01-01 to PunchTime by plain DateTime subtraction, with no
				// time zone conversion; for example, 1970-01-02 00:00 gives 86,400,000.
				AddTimeData.Mls1970Date = Convert.ToInt64 ((PunchTime - new DateTime (1970, 1, 1)).TotalMilliseconds);
				AddTimeData.UserIDs = selectedEmployessIDs;
				MainActivity act = this.MyActivity;
				// If the position cannot be obtained, nothing is sent; the coordinates read below
				// are activity fields that this call fills.
				if (!await act.GetPositionAsync (30000)) 
				{
					ShowMessage (GetString (Resource.String.errorLocationTitle), 
						GetString (Resource.String.errorLocationMsg));
					MyActivity.ShowLoading (false);
					return;
				}

				var punchDetails = new Punch() 
				{
					DeviceID = act.GetDeviceID (), 
					Latitude = act.latitude, 
					Longitude = act.longitude, 
					Altitude = act.altitude, 
					Address = act.getReverseGeoLocation(act.latitude, act.longitude), 
					Note = note
				};

				// The project id is sent only in project mode, while a chosen job code is sent in
				// either mode.
				if (Utilities.JobTrackingByProject && project != null) 
				{				
					punchDetails.ProjectId = project.ProjectId;
				}
				if (jobCode != null) {
					punchDetails.JobCode = jobCode.Code;
				}
				AddTimeData.PunchDetails = punchDetails;

				await MelroRia.Client.PostAddTimeAsync (AddTimeData);

				// The form is reset only when ShowStatusMessage returns true; otherwise the
				// entered values stay for another try.
				if (MyActivity.ShowStatusMessage())
				{
					await ClearSelection ();
				}
			} 
			catch (Exception ex)
			{
				System.ECExceptionManager.ECPrintException (ex, Context);
			} 
			finally
			{
				// The finally block also runs on the early returns above, so the loading indicator
				// is always cleared.
				MyActivity.ShowLoading (false);
				HideKeyBoard();
			}
		}

		private async Task ClearSelection()
		{
			try
			{
				project = null;
				btnProjects.Text = GetString(Resource.String.default_projects);

				txtNote.Text = string.Empty;
				jobCode = null;
				btnJobCodes.Text = GetString(Resource.String.default_jobCodes);
				if (Utilities.JobTrackingByProject)
				{
					// In project mode the job code button stays hidden until a project is chosen
					// again.
					btnJobCodes.Visibility = ViewStates.Gone;
				}
				ResetEmployeeSelected();

				// Each reset restarts the clock from a fresh server time, not from the device
				// clock.
				PunchTime = await MelroRia.Client.GetServerDateTimeAsync();
				TimeUpdater ();
			}
			catch (Exception ex)
			{
				System.ECExceptionManager.ECPrintException (ex, Context);
			}
		}

		private void ResetEmployeeSelected()
		{
			btnAddTime.Enabled = false;
			btnAddTime.Text = GetString (Resource.String.AddTimeFragment_btnAddTime);
			selectedEmployessIDs = null;
			btnEmployees.Text = GetString (Resource.String.default_employees);
		}

		void btnEmployees_Click (object sender, EventArgs e)
		{
			var intent = new Intent (Activity, typeof(EmployeeSelectorActivity));
			intent.PutExtra("selected_jobcode", jobCode != null ? jobCode.Code : string.Empty);
			intent.PutExtra("selected_project", project != null ? project.ProjectId.ToString() : string.Empty);
			// Request code 5 is the one OnActivityResult checks before it accepts the returned
			// employee list.
			StartActivityForResult (intent, 5);
		}

		async void btnProjects_Click (object sender, EventArgs e)
		{
			try
			{	
				List<ProjectVM> projects = await ProjectJobDataProvider.Provider.GetProjects(false, false);

				ShowMessage(Resource.String.default_projects, projects.Select(x => x.Description).ToArray(), 
					(object send, DialogClickEventArgs ev) => 
					{
						project = projects[ev.Which];
						// A real project is labelled "[id] description", so id 12 "Roof" gives
						// "[12] Roof"; a project with id -1 shows only its description.
						btnProjects.Text = project != null ? project.ProjectId != -1 ? 
							string.Format("[{0}] {1}", project.ProjectId, project.Description) : project.Description
							: GetString(Resource.String.default_projects);

						// A new project clears the earlier job code and drops any employee
						// selection made for the old values.
						jobCode = null;
						btnJobCodes.Enabled = true;
						btnJobCodes.Visibility = ViewStates.Visible;
						btnJobCodes.Text = GetString(Resource.String.default_jobCodes);
						if (selectedEmployessIDs != null)
						{
							ResetEmployeeSelected();
						}
					});
			}
			catch (Exception ex)
			{
				System.ECExceptionManager.ECPrintException (ex, Context);
			}
		}

		async void btnJobCodes_Click (object sender, EventArgs e)
		{
			try
			{
				List<JobCodeStruct> jobs = new List<JobCodeStruct>();
				if (Utilities.JobTrackingByProject && project != null)
				{
					jobs = await ProjectJobDataProvider.Provider.GetJobs(project.ProjectId, false, false);
				}
				else
				{
					// Outside project mode, or with no project chosen, -1 is passed instead of a
					// project id.
					jobs = await ProjectJobDataProvider.Provider.GetJobs(-1, false, false);
				}

				ShowMessage (Resource.String.default_jobCodes, jobs.Select (x => x.Description).ToArray (), 
					(object send, DialogClickEventArgs ev) => 
					{
						jobCode = jobs[ev.Which];
						btnJobCodes.Text = jobCode != null ? 
							string.Format("[{0}] {1}", jobCode.Code, jobCode.Description)
							: GetString(Resource.String.default_jobCodes);

						if (selectedEmployessIDs != null)
						{
							ResetEmployeeSelected();
						}
					});
			}
			catch (Exception ex)
			{
				System.ECExceptionManager.ECPrintException (ex, Context);
			}
		}

		void btnTime_Click (object sender, EventArgs e)
		{
			// Opens at 12:00 in 12-hour mode; the chosen time stops the live clock so it is no
			// longer advanced, and the date is kept.
			new TimePickerDialog (MyActivity, (o, timeSetEvenArgs) =>
			                      {
				timer?.Stop ();
				PunchTime = new DateTime (PunchTime.Year, PunchTime.Month, PunchTime.Day, 
					timeSetEvenArgs.HourOfDay, timeSetEvenArgs.Minute, DateTime.Now.Second);
				lblTime.Text = PunchTime.ToString ("hh:mm");
				lblAmPm.Text = PunchTime.ToString ("tt");
			}, 12, 0, false).Show ();
		}

		void btnDate_Click (object sender, EventArgs e)
		{
			new DatePickerDialog (MyActivity, (o, dateSetEvenArgs) =>
			                      {
				// Android reports the month zero-based, hence the +1; the time of day already in
				// PunchTime is kept.
				PunchTime = new DateTime (dateSetEvenArgs.Year, dateSetEvenArgs.MonthOfYear + 1, dateSetEvenArgs.DayOfMonth,
					PunchTime.Hour, PunchTime.Minute, PunchTime.Second);
				lblDate.Text = PunchTime.ToLongDateString ();
			}, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) 
			{ DatePicker = { DateTime = DateTime.Now } }.Show ();
		}

		/// <summary>
		/// Set by OnActivityResult so that the following OnResume skips ClearSelection and keeps
		/// the returned employees.
		/// </summary>
		bool fromResutlActivity;
		public override async void OnResume ()
		{
			base.OnResume ();
			if(fromResutlActivity)
			{
				fromResutlActivity = false;
				return;
			}
			await ClearSelection ();
			fromResutlActivity = false;
			layout_addtime.Visibility = ViewStates.Visible;
			ShowLoading (false);
		}

		public override void OnActivityResult (int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			if ((int)Result.Ok == resultCode && requestCode == 5)
			{
				selectedEmployessIDs = data.GetStringArrayExtra ("SelectedEmployees");
				// An empty returned array leaves posting disabled, as if nothing were chosen.
				if (selectedEmployessIDs.Length != 0)
				{
					btnAddTime.Enabled = true;
					btnEmployees.Text = string.Format ("{0} {1}", selectedEmployessIDs.Length, GetString (Resource.String.employees_selected));
				}
				else
				{
					btnAddTime.Enabled = false;
					btnEmployees.Text = GetString (Resource.String.default_employees);
				}
			}
			// Set after every result, including cancelled ones, so the next resume does not reset
			// the form.
			fromResutlActivity = true;
		}
		private void TimeUpdater ()
		{
			lblDate.Text = PunchTime.ToLongDateString ();
			lblTime.Text = PunchTime.ToString ("hh:mm");
			lblAmPm.Text = PunchTime.ToString("tt");

			if (timer != null)
			{
				timer.Stop ();
			}
			// The first tick waits 60000 ms minus the current millisecond, so 59,750 ms when the
			// clock reads .250; later ticks use a full minute.
			timer = new System.Timers.Timer (60000 - DateTime.Now.Millisecond);
			lastTime = DateTime.Now;
			timer.Elapsed += (o, e) => 
			{
				timer.Interval = 60000;
				PunchTime = PunchTime.AddMinutes (1);
				// Corrects the added minute by how far the real gap differs from 60000 ms, so a
				// 60,120 ms gap adds 1 minute plus 120 ms.
				PunchTime = PunchTime.AddMilliseconds ((DateTime.Now - lastTime).TotalMilliseconds - 60000);
				lastTime = DateTime.Now;
				// Elapsed fires on a thread-pool thread, so the label updates are marshalled to
				// the UI thread.
				MyActivity.RunOnUiThread (() => 
					{
						lblDate.Post (() => lblDate.Text = PunchTime.ToLongDateString ());
						lblTime.Post (() => lblTime.Text = PunchTime.ToString ("hh:mm"));
						lblAmPm.Post (() => lblAmPm.Text = PunchTime.ToString ("tt"));
					});
			};
			timer.Start ();
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();
			HideKeyBoard ();
			timer?.Stop ();
		}
	}
}
