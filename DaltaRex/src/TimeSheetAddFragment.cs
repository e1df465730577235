/*
 * Form for adding one time-sheet entry, or viewing and editing an existing one, inside a
 * TimeSheetVM. Each field button opens a picker and writes the choice both to the button text and
 * to SelectedTimeSheet, which is the existing entry at SelectedPosition or a new entry made on
 * first use. CanEditButtons gates every picker: new entries start editable, existing ones stay
 * read-only until the menu's edit action, and canedit false blocks both. Saving checks project,
 * job and date, appends a new entry to the wrapper, posts the whole TimeSheetVM and goes back on
 * success.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using System.Collections.Generic;
using PelriTra;
using DaltaRex.Fragments;
using PelriTra.DataProviders;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Support.V4.Content;
using Selmevik.WebClient;
using Newtonsoft.Json;

namespace DaltaRex
{
	public class TimeSheetAddFragment: BaseFragment
	{
        Button btnDate, btnProject, btnJob, btnHours, btnQuantity, btnDepartment, btnLocation, btnNote;
        /// <summary>
        /// Chosen project; seeded from the entry in edit view and read by TxtJob_Click to limit
        /// jobs to that project.
        /// </summary>
        ProjectVM project;
        JobCodeStruct jobCode;
        /// <summary>
        /// Backing entry for a new time sheet, created lazily by SelectedTimeSheet and not used in
        /// edit view.
        /// </summary>
        TimeSheetEntryVM _timeSheet;
        NumberPicker nupHours, nupMinutes;
        /// <summary>
        /// Kept after the first fetch and reused on later taps; a null nomenclature result is not
        /// kept, so the next tap fetches again.
        /// </summary>
        List<ProjectVM> projects;
        List<NomencVM> lisNomecDepartments;
        List<NomencVM> listNomecLocation;
        /// <summary>
        /// Default button background, captured from the date button; the date, project and job
        /// handlers put it back to clear the highlight set by ValidateEmptyFilds.
        /// </summary>
        Drawable btnColor;
        /// <summary>
        /// When false, CanEditButtons stays false and the save and edit menu items are removed, so
        /// the form is view-only.
        /// </summary>
        readonly bool canedit;

        bool IsEditView
        {
            get;
            set;
        }        

        TimeSheetVM TimeSheetWrap
        {
            get;
            set;
        }

        int SelectedPosition
        {
            get;
            set;
        }

        bool CanEditButtons
        {
            get;
            set;
        }

        public string employeeID
        {
            get;
            set;
        }

        /// <summary>
        /// In edit view, changes go straight into TimeSheetWrap.Entries[SelectedPosition], so
        /// SelectedPosition must be a valid index; otherwise every call returns the same lazily
        /// created entry, so all handlers fill one object.
        /// </summary>
        TimeSheetEntryVM SelectedTimeSheet
        {
            get
            {
                if (IsEditView)
                {
                    return TimeSheetWrap.Entries[SelectedPosition];
                }
                if (_timeSheet == null)
                {
                    _timeSheet = new TimeSheetEntryVM();
                }
                return _timeSheet;
            }
        }

        public TimeSheetAddFragment(TimeSheetVM timeSheetWrap, bool isEditView, int selectedPosition, bool canedit, string employeeID)
		{
            this.employeeID = employeeID;
            this.canedit = canedit;
			TimeSheetWrap = timeSheetWrap;
            IsEditView = isEditView;
            SelectedPosition = selectedPosition;

            // Example: isEditView true with canedit true starts read-only until the edit action;
            // isEditView false with canedit true starts editable; canedit false always starts
            // read-only.
            CanEditButtons = !IsEditView;
            if (!canedit)
                CanEditButtons = false;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            base.OnCreateView(inflater, container, savedInstanceState);
            View v = inflater.Inflate(Resource.Layout.timesheet_add_layout, null);
            // Hands MyActivity.AddFragmentToGoBack a TimeSheetDetailsFragment built from
            // TimeSheetWrap.Desviation and employeeID.
            MyActivity.AddFragmentToGoBack(new TimeSheetDetailsFragment { _currentPos = TimeSheetWrap.Desviation, _employeeID = employeeID });

            SetHasOptionsMenu(true);

            if (IsEditView)
            {
                SetTitle(Resource.String.title_time_sheet);
            }
            else
            {
                SetTitle(Resource.String.action_add);
            }

            // Buttons must be looked up before FillFormToEdit writes to them; reversing these
            // calls would leave the button fields null.
            AddEventsButtons(v);

            if (IsEditView)
            {
                FillFormToEdit();
            }
            return v;
		}

        private void FillFormToEdit()
        {
            TimeSheetEntryVM selected = SelectedTimeSheet;
            // A ProjectName of "-1" is rewritten on the entry itself to the no-project text with
            // ProjectId -1.
            if (selected.ProjectName == "-1")
            {
                selected.ProjectName = GetString(Resource.String.no_project);
                selected.ProjectId = -1;
            }
            // Seeding project and jobCode lets the job picker filter by the entry's project
            // without a new project choice.
            project = new ProjectVM { ProjectId = selected.ProjectId, Description = selected.ProjectName };
            jobCode = new JobCodeStruct { Code = selected.Job, Description = selected.JobName };
            btnDate.Text = selected.Date.ToLongDateString();
            btnProject.Text = string.Format("[{0}] {1}", selected.ProjectId, selected.ProjectName);
            btnJob.Text = string.Format("[{0}] {1}", selected.Job, selected.JobName);
            btnHours.Text = selected.GetHours();
            // A quantity of zero shows as "0"; any other value uses its default ToString.
            btnQuantity.Text = Math.Abs(selected.Quantity) > 0 ? selected.Quantity.ToString() : "0";
            btnDepartment.Text = string.Format("[{0}] {1}", selected.Department, selected.DepartmentName);
            btnLocation.Text = string.Format("[{0}] {1}", selected.Location, selected.LocationName);
            btnNote.Text = selected.Note;
        }
        void TxtDate_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            btnDate.Background = btnColor;
            Button txtDate = sender as Button;
            DatePickerFragment.NewInstance(delegate (DateTime time)
            {
                // Dates outside the wrapper's period are refused with a snackbar and leave the
                // entry unchanged.
                if (!isValidDate(time))
                {
                    MyActivity.ShowMessageSnackbarError(Resource.String.date_error);
                    return;
                }
                if (txtDate != null) txtDate.Text = time.ToLongDateString();
                btnDate.Text = time.ToLongDateString();
                // Stored as midnight of the chosen day through ToMls1970; ValidateEmptyFilds reads
                // a value of 0 as no date chosen.
                SelectedTimeSheet.Mls1970 = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0).ToMls1970();
            }).Show(MyActivity.FragmentManager, DatePickerFragment.TAG);
        }

        bool isValidDate(DateTime time)
        {
            DateTime startDate = TimeSheetWrap.StartPeriodMls1970.FromMls1970();
            DateTime endDate = TimeSheetWrap.EndPeriodMls1970.FromMls1970();
            // Both ends are inclusive and compared as full DateTime values: a picked day equal to
            // the period start passes, and one a day past the end fails.
            if (startDate <= time && time <= endDate)
                return true;
            return false;
        }

        void AddEventsButtons(View _view)
        {
            btnDate = _view.FindViewById<Button>(Resource.Id.txtDate);
            btnProject = _view.FindViewById<Button>(Resource.Id.btnProject);
            btnJob = _view.FindViewById<Button>(Resource.Id.txtJob);
            btnHours = _view.FindViewById<Button>(Resource.Id.txtHoursNumber);
            btnQuantity = _view.FindViewById<Button>(Resource.Id.btnQuantity);
            btnQuantity.Text = "0";
            btnDepartment = _view.FindViewById<Button>(Resource.Id.txtDeparmentCode);
            btnLocation = _view.FindViewById<Button>(Resource.Id.txtLocationCode);
            btnNote = _view.FindViewById<Button>(Resource.Id.txtNote);
            btnDate.Click += new EventHandler(TxtDate_Click);
            btnProject.Click += new EventHandler(TxtProject_Click);
            btnJob.Click += new EventHandler(TxtJob_Click);
            btnHours.Click += new EventHandler(TxtHours_Click);
            btnQuantity.Click += new EventHandler(TxtQuantity_Click);
            btnDepartment.Click += new EventHandler(TxtDepartment_Click);
            btnLocation.Click += new EventHandler(TxtLocation_Click);
            btnNote.Click += new EventHandler(TxtNote_Click);
            // Captured right after lookup, before validation can recolor any button.
            btnColor = btnDate.Background;
        }

        async void TxtProject_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            btnProject.Background = btnColor;
            try
            {
                // The list loads only on the first tap, with the loading indicator covering the
                // wait.
                if (projects == null)
                {
                    ShowLoading(true);
                    projects = await ProjectJobDataProvider.Provider.GetProjects(true);
                    ShowLoading(false);
                }

                ShowMessage(Resource.String.ad_choice_project, projects.Select(x => x.Description).ToArray(), delegate (object send, DialogClickEventArgs ev)
                {
                    project = projects[ev.Which];
                    // Project -1 shows only its description; others show "[id] description".
                    btnProject.Text = project != null ? (project.ProjectId != -1 ? string.Format("[{0}] {1}", project.ProjectId, project.Description) : project.Description) : GetString(Resource.String.no_value_selected);
                    // A new project clears the job, since the old job may not belong to it, so
                    // validation requires picking a job again.
                    jobCode = null;
                    SelectedTimeSheet.Job = string.Empty;
                    btnJob.Text = GetString(Resource.String.no_value_selected);
                     SelectedTimeSheet.ProjectId = project.ProjectId;
                });
            }
            catch (Exception ex)
            {
                // Hides the loading indicator when the fetch or list building throws, since the
                // call after the await is then skipped.
                ShowLoading(false);
                ECExceptionManager.ECPrintException(ex, this.Context);
            }
        }

        async void TxtJob_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            btnJob.Background = btnColor;
            try
            {
                // Jobs are fetched on every tap, not kept, because with
                // Utilities.JobTrackingByProject the list depends on the current project; with no
                // project chosen, all jobs are fetched.
                List<JobCodeStruct> jobs = new List<JobCodeStruct>();
                ShowLoading(true);
                if (Utilities.JobTrackingByProject && project != null)
                    jobs = await ProjectJobDataProvider.Provider.GetJobs(project.ProjectId);
                else
                    jobs = await ProjectJobDataProvider.Provider.GetJobs();
                ShowLoading(false);
                ShowMessage(Resource.String.ad_choice_job, jobs.Select(x => x.Description).ToArray(), delegate (object send, DialogClickEventArgs ev)
                   {
                       jobCode = jobs[ev.Which];
                       btnJob.Text = jobCode != null ? string.Format("[{0}] {1}", jobCode.Code, jobCode.Description) : GetString(Resource.String.no_value_selected);
                       SelectedTimeSheet.Job = jobCode.Code;
                   });
            }
            catch (Exception ex)
            {
                ShowLoading(false);
                ECExceptionManager.ECPrintException(ex, this.Context);
            }
        }

        void TxtHours_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;

            ShowCountDownPickerSelector();
        }

        void ShowCountDownPickerSelector()
        {
            LayoutInflater inflater = MyActivity.LayoutInflater;
            View customView = GetCountDownPickerView(inflater);

            AlertDialog.Builder builder = new AlertDialog.Builder(MyActivity);
            builder.SetTitle(GetString(Resource.String.write_hours));
            string strSave = GetString(Resource.String.save_button);

            builder.SetPositiveButton(strSave, delegate (object sender, DialogClickEventArgs e)
            {
                int hours = nupHours.Value;
                int minutes = nupMinutes.Value;
                // Minutes are padded to two digits: 7 hours 5 minutes gives "7:05", 7 and 30 gives
                // "7:30".
                string strMin = minutes >= 10 ? minutes.ToString() : "0" + minutes;
                btnHours.Text = string.Format("{0}:{1}", hours, strMin);
                SelectedTimeSheet.Hrs = hours;
                SelectedTimeSheet.Mins = minutes;
            });

            builder.SetView(customView);
            string strCancel = GetString(Resource.String.cancel_button);
            // Cancel leaves the entry and the button as they were.
            builder.SetNegativeButton(strCancel, delegate (object sender, DialogClickEventArgs e)
            {
            });
            var dialog = builder.Create();
            // Click handlers run on the UI thread, where RunOnUiThread runs the action at once, so
            // the dialog is already shown when its title view is looked up below.
            MyActivity.RunOnUiThread(dialog.Show);
            TextView alertTitle = dialog.FindViewById(Android.Resource.Id.Title) as TextView;
            if (alertTitle != null)
                alertTitle.Gravity = GravityFlags.CenterHorizontal;
        }

        View GetCountDownPickerView(LayoutInflater inflater)
        {
            View customView = inflater.Inflate(Resource.Layout.NumberPickerLay, null);
            // Stores the pickers in fields that the save callback and SaveHours_Click read, so
            // this must run before either.
            nupHours = customView.FindViewById<NumberPicker>(Resource.Id.nupHours);
            // Blocking descendant focus keeps the pickers' inner text fields from taking focus.
            nupHours.DescendantFocusability = DescendantFocusability.BlockDescendants;
            nupHours.MinValue = 0;
            nupHours.MaxValue = 23;
            // Pickers start at the entry's current hours and minutes, within 0–23 and 0–59.
            nupHours.Value = SelectedTimeSheet.Hrs;
            nupMinutes = customView.FindViewById<NumberPicker>(Resource.Id.nupMinutes);
            nupMinutes.DescendantFocusability = DescendantFocusability.BlockDescendants;
            nupMinutes.MinValue = 0;
            nupMinutes.MaxValue = 59;
            nupMinutes.Value = SelectedTimeSheet.Mins;
            return customView;
        }

        void TxtQuantity_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            EditText tex = new EditText(Context);

            // The EditText is passed to ShowMessage; its text is read only when the confirm
            // callback runs.
            ShowMessage(Resource.String.edit_timesheet_quantity, null, delegate (object sender2, DialogClickEventArgs e2)
            {
                string text = tex.Text;
                double quantity;
                // Parsing follows the current culture; text that fails to parse leaves the button
                // and entry unchanged, while accepted text is shown exactly as typed.
                if (!double.TryParse(text, out quantity))
                    return;
                btnQuantity.Text = text;
                SelectedTimeSheet.Quantity = quantity;
            }, null, null, tex);
        }

        async void TxtDepartment_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            try
            {
                if (lisNomecDepartments == null)
                {
                    ShowLoading(true);
                    // Departments are filtered by the company and employee IDs of
                    // Globals.LoggedInUserData.
                    lisNomecDepartments = await MelroRia.Client.GetNomencsAsync(new NomencFilter { CompanyId = Globals.LoggedInUserData.CompanyID, UserId = Globals.LoggedInUserData.EmployeeID, Type = NomencFilter.NomencType.Department });
                    ShowLoading(false);
                }

                // A null result opens no dialog, and the field stays null, so the next tap fetches
                // again.
                if (lisNomecDepartments == null) return;
                ShowMessage(Resource.String.ad_choice_department, lisNomecDepartments.Select(x => x.Description).ToArray(), delegate (object send, DialogClickEventArgs ev)
                {
                    NomencVM nomenc = lisNomecDepartments[ev.Which];
                    btnDepartment.Text = nomenc != null ? string.Format("[{0}] {1}", nomenc.Code, nomenc.Description) : GetString(Resource.String.no_value_selected);
                    SelectedTimeSheet.Department = nomenc.Code;
                });
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, this.Context);
            }
        }

        async void TxtLocation_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            try
            {
                if (listNomecLocation == null)
                {
                    ShowLoading(true);
                    // Same flow as departments, with the Location type.
                    listNomecLocation = await MelroRia.Client.GetNomencsAsync(new NomencFilter { CompanyId = Globals.LoggedInUserData.CompanyID, UserId = Globals.LoggedInUserData.EmployeeID, Type = NomencFilter.NomencType.Location });
                    ShowLoading(false);
                }

                if (listNomecLocation == null) return;
                ShowMessage(Resource.String.ad_choice_location, listNomecLocation.Select(x => x.Description).ToArray(), delegate (object send, DialogClickEventArgs ev)
                {
                    NomencVM nomenc = listNomecLocation[ev.Which];
                    btnLocation.Text = nomenc != null ? string.Format("[{0}] {1}", nomenc.Code, nomenc.Description) : GetString(Resource.String.no_value_selected);
                    SelectedTimeSheet.Location = nomenc.Code;
                });
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, this.Context);
            }
        }

        void TxtNote_Click(object sender, EventArgs e)
        {
            if (!CanEditButtons)
                return;
            EditText tex = new EditText(Context);

            ShowMessage(Resource.String.note_title, null, delegate (object sender2, DialogClickEventArgs e2)
            {
                // Any text, including an empty one, is accepted as the note.
                string text = tex.Text;
                btnNote.Text = text;
                SelectedTimeSheet.Note = text;
            }, null, null, tex);
        }

        public override async void OnResume()
        {
            base.OnResume();
            // Refresh is awaited each time the fragment resumes.
            await Refresh();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Menu rules, in order: keep save while editable and edit while read-only; drop edit
            // when the wrapper is not a time sheet; drop both when canedit is false. Example: an
            // existing entry with canedit true shows only edit; after it is tapped,
            // InvalidateOptionsMenu rebuilds the menu with only save.
            menu.Clear();
            inflater.Inflate(Resource.Menu.menu_timesheet_edit_view, menu);
            if (CanEditButtons)
                menu.RemoveItem(Resource.Id.btnEditAction);
            else
                menu.RemoveItem(Resource.Id.btnSaveTimeSheet);
            if (!TimeSheetWrap.IsTimeSheet)
                menu.RemoveItem(Resource.Id.btnEditAction);
            if (!canedit){
                    menu.RemoveItem(Resource.Id.btnSaveTimeSheet);
                    menu.RemoveItem(Resource.Id.btnEditAction);
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.btnSaveTimeSheet)
                SendTimeSheetToServer();
            if (item.ItemId == Resource.Id.btnEditAction)
            {
                // Unlocks every picker; the title and the rebuilt menu switch to edit mode.
                CanEditButtons = true;
                SetTitle(Resource.String.title_time_sheet_edit);
                MyActivity.InvalidateOptionsMenu();
            }
            return (base.OnOptionsItemSelected(item));
        }

        async void SendTimeSheetToServer()
        {
            try
            {
                if (TimeSheetWrap == null)
                    return;
                // Validation runs before the entry is added, so a failed check adds nothing.
                if (!ValidateEmptyFilds())
                {
                    MyActivity.ShowMessageSnackbarError(Resource.String.notfy_filed);
                    return;
                }
                // Contains keeps a new entry from being added twice when save is tapped again
                // after a failed post; the entry stays in Entries after a failure.
                if (!IsEditView && !TimeSheetWrap.Entries.Contains(SelectedTimeSheet))
                    TimeSheetWrap.Entries.Add(SelectedTimeSheet);
                                    
                ShowLoading(true);
                // The whole TimeSheetVM with all its entries is posted, not just the selected one.
                bool send = await MelroRia.Client.PostAddTimeSheetAsync(TimeSheetWrap);
                ShowLoading(false);
                if (send)
                    ShowMessageSnackbar(Resource.String.send_added);
                else
                    MyActivity.ShowMessageSnackbarError(Resource.String.failed);
                // Going back only after success keeps the form open for another try.
                if (send)
                    MyActivity.OnBackPressed();
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, this.Context);
            }
        }

        bool ValidateEmptyFilds()
        {
            // Fill color that marks a missing field until its handler restores btnColor.
            Color emptyResColor = new Color(239, 154, 154);
            bool res = true;
            // All three checks run without stopping early, so every missing field is marked. A
            // ProjectId of 0 counts as unset, while -1, the no-project value, passes.
            if (SelectedTimeSheet.ProjectId == 0)
            {
                btnProject.SetBackgroundColor(emptyResColor);
                res = false;
            }
            if (string.IsNullOrEmpty(SelectedTimeSheet.Job))
            {
                btnJob.SetBackgroundColor (emptyResColor);
                res = false;
            }
            if (SelectedTimeSheet.Mls1970 == 0)
            {
                btnDate.SetBackgroundColor(emptyResColor);
                res = false;
            }
            return res;
        }

        void SaveHours_Click(object sender, DialogClickEventArgs e)
        {
            // Same steps as the hours dialog's save callback; it reads the picker fields, so
            // GetCountDownPickerView must have run first.
            int hours = nupHours.Value;
            int minutes = nupMinutes.Value;
            string strMin = minutes >= 10 ? minutes.ToString() : "0" + minutes;
            btnHours.Text = string.Format("{0}:{1}", hours, strMin);
            SelectedTimeSheet.Hrs = hours;
            SelectedTimeSheet.Mins = minutes;
        }
    }
}
