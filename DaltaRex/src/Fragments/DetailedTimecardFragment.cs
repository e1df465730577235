/*
 * Shows one employee's timecard for one period as a list of shift rows, and lets the user move the
 * timecard between statuses from the options menu. A TimecardController, built from the user's
 * role, the period and the employee id, loads the data, changes the status, chooses the title and
 * decides which menu items appear. OnResume and pull-to-refresh reload the timecard. Each
 * successful load or status change replaces the list adapter, rebuilds the menu and updates the
 * title. Tapping a row opens the shift editor only when the controller's data allows it.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using DaltaRex.Adapters;
using PelriTra;
using Selmevik.WebClient;
using Android.Graphics;
using System.Threading.Tasks;

namespace DaltaRex.Fragments
{
    public class DetailedTimecardFragment : BaseFragment
    {
        ListView lvTimecardsDetails;
        PelriTra.TimecardController _timecardController;
        PelriTra.ENUserRole _enumUserRole;

        View _view;
        /// <summary>
        /// Passed to the controller and to the editor, and offset for the back target; for example,
        /// period 0 gives currentPos 500.
        /// </summary>
        int _period;
        string _employeeID = string.Empty;
        string _employeeName;


        /// <summary>
        /// Leaves the period at 0 and the employee id empty.
        /// </summary>
        public DetailedTimecardFragment ()
        {
        }

        /// <summary>
        /// The desv argument is stored as the period.
        /// </summary>
        public DetailedTimecardFragment(int desv, string selectedEmployeeId  , string employeeName)    {
            _employeeName = employeeName;
            _period = desv;
            _employeeID = selectedEmployeeId;
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);
            _view = inflater.Inflate (Resource.Layout.Timecard_Detail_Layout, null);

            lvTimecardsDetails = _view.FindViewById<ListView>(Resource.Id.lview_timecards_detail);
            lvTimecardsDetails.ItemClick += ShowEditTimecard;

            // The preference is read each time the view is created, so the role follows the stored
            // setting at that moment.
            Boolean isAdmin = _preference.GetBoolean ("pref_key_is_administrator");
            // Administrators take the Admin role; everyone else is treated as an employee.
            _enumUserRole = (isAdmin) ? ENUserRole.Admin : ENUserRole.Employee;

            // A new controller is made for each view creation; OnCreateOptionsMenu,
            // ShowEditTimecard and the status calls all use it.
            _timecardController = new TimecardController (_enumUserRole, _period, _employeeID);


            SetHasOptionsMenu (true);
            // The refresh handler calls the Refresh override below, which reloads the timecard.
            InitRefresh (_view, Resource.Id.refresher_timecards_detail);
            // Back navigation returns to the container for the same employee, positioned from the
            // period.
            MyActivity.AddFragmentToGoBack(new TimecardContainerFragment(){SelectedEmployeeId=_employeeID, employeeName= _employeeName, currentPos=_period + 500});
            return _view;
        }

        void ShowEditTimecard (object sender, AdapterView.ItemClickEventArgs e)
        {
            // Returns silently when an employee may not edit this timecard, or when the controller
            // reports the period as invalid.
            if (_timecardController._enumUserRole == ENUserRole.Employee && !_timecardController.timecard.EmployeeCanEditTimecard)
                return;

            if (!_timecardController.isValidPeriod())
                return;

            // e.Position indexes Shifts directly, which matches the adapter that UpdateView builds
            // from the same timecard.
            ShiftRowVM row = _timecardController.timecard.Shifts[e.Position];
            // Only non-absence rows of a pending timecard open the editor; the first log of the
            // row decides whether it is an absence.
            if (!row.Logs [0].Absence && _timecardController.timecard.EnumTimercadStatus == ENTimecardStatus.Pending) {
                ECExceptionManager.ECSetBackgroundColorClick (e);
                MyActivity.ShowFragment(new DetailedTimecardEditFragment(row,_employeeID,_period, _employeeName));
            }
                
        }

        /// <summary>
        /// The handler is async void, so base.OnResume runs first and the title is updated once
        /// loading has finished or failed.
        /// </summary>
        public override async void OnResume ()
        {
            base.OnResume ();
            await UpdateTimecard ();
            UpdateTitle ();
        }

        /// <summary>
        /// Starts from an empty menu and adds nothing unless CanShowOptions allows it. Otherwise
        /// the full menu is inflated and each item whose button type the controller rejects is
        /// removed. Note that the pairing of ids to button types here is fixed: for example,
        /// item_break_out follows btnReviewAdmin and item_break_in follows btnUndoAdmin.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater){
            menu.Clear();
            if (_timecardController.CanShowOptions ()) {
                inflater.Inflate (Resource.Menu.menu_timecard, menu);

                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnReviewEmployee))
                    menu.RemoveItem (Resource.Id.item_go_in);

                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnApproveEmployee))
                    menu.RemoveItem (Resource.Id.item_go_out);

                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnDisapproveEmployee))
                    menu.RemoveItem (Resource.Id.item_reject);

                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnUndoEmployee))
                    menu.RemoveItem (Resource.Id.item_clear_approval);


                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnReviewAdmin))
                    menu.RemoveItem (Resource.Id.item_break_out);

                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnApproveAdmin))
                    menu.RemoveItem (Resource.Id.item_approve);


                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnDisapproveAdmin))
                    menu.RemoveItem (Resource.Id.item_respond);

                if (!_timecardController.ShowButtonFor (TimecardController.ButtonType.btnUndoAdmin))
                    menu.RemoveItem (Resource.Id.item_break_in);
            }

            base.OnCreateOptionsMenu (menu, inflater);
        }

        public override bool OnOptionsItemSelected (IMenuItem item){
			switch (item.ItemId) {
				case Resource.Id.item_go_in:
					// With an out-of-shift entry, reviewing needs confirmation first.
					if (!_timecardController.HasOutOfShift)
					{
						MyActivity.RunOnUiThread(async() =>{
							await ChangeTimecardStatus (ENTimecardStatus.Reviewed, null);}
						);
					} else {
						MyActivity.RunOnUiThread(()=>{
							this.ShowMessage(Resource.String.dialog_ok_negative_title, 
								Resource.String.dialog_ok_negative_message, null, async (sender, e) => {
									await ChangeTimecardStatus (ENTimecardStatus.Reviewed, null);});
						});
					}
				break;

				// The employee's approval is sent without notes.
				case Resource.Id.item_go_out:
					MyActivity.RunOnUiThread(async () => {
						await ChangeTimecardStatus(ENTimecardStatus.ApprovedByEmployee); 
					}
				);
				break;

				// The text typed into the dialog's EditText is sent as notes with the employee's
				// disapproval when OK is pressed.
				case Resource.Id.item_reject:
                EditText tex = new EditText (this.Context);
                ShowMessage (Resource.String.statu_disapprove_message, null, async (sender, e) => {
                    await ChangeTimecardStatus (ENTimecardStatus.DisapprovedByEmployee, tex.Text);
                }, null, null, tex);
				break;

				// Resets the status to None, clearing the approval.
				case Resource.Id.item_clear_approval:
					MyActivity.RunOnUiThread(async () => {
							await ChangeTimecardStatus(ENTimecardStatus.None); 
						}
					);
				break;

				// The Home button goes back through the activity's back handling.
				case global::Android.Resource.Id.Home:
					MyActivity.OnBackPressed();
				break;

				// The admin review follows the same confirm-on-out-of-shift rule as item_go_in.
				case Resource.Id.item_break_out:
				{
					if (!_timecardController.HasOutOfShift)
					{
						MyActivity.RunOnUiThread(async() =>{
                            await ChangeTimecardStatus (ENTimecardStatus.Reviewed, null);}
						);
					} else {
						MyActivity.RunOnUiThread(()=>{
							this.ShowMessage(Resource.String.dialog_ok_negative_title, 
								Resource.String.dialog_ok_negative_message, null, async (sender, e) => {
                                    await ChangeTimecardStatus (ENTimecardStatus.Reviewed, null);});
						});
					}
				}
				break;

				case Resource.Id.item_approve:
				{
					// Approving a pending timecard that has an out-of-shift entry needs
					// confirmation first.
					if (_timecardController.HasOutOfShift && _timecardController.timecard.EnumTimercadStatus == ENTimecardStatus.Pending)
					{
						MyActivity.RunOnUiThread(()=>{
                            this.ShowMessage(Resource.String.dialog_ok_negative_title, 
                                Resource.String.dialog_ok_negative_message, null, async (sender, e) => {
                                    await ChangeTimecardStatus (ENTimecardStatus.ApprovedByManager);});
						});
					}
					else 
					{
						MyActivity.RunOnUiThread(async() =>{
                            await ChangeTimecardStatus (ENTimecardStatus.ApprovedByManager);}
						);
					}

				}
				break;

				// The reply text is sent as notes with the manager's disapproval.
				case Resource.Id.item_respond:
                EditText tex2 = new EditText (this.Context);
                ShowMessage (Resource.String.statu_disapprove_message, null, async (sender, e) => {
                    await ChangeTimecardStatus (ENTimecardStatus.DisapprovedByManager, tex2.Text);
                }, null, null, tex2);
				break;

				// The admin undo also resets the status to None.
				case Resource.Id.item_break_in:
					MyActivity.RunOnUiThread(async () => {
                        await ChangeTimecardStatus (ENTimecardStatus.None); }
					);
				break;
			}
			// The base result is returned for every item, whether or not it was handled above.
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Can run after an async load finishes, so it returns early if the fragment has been
		/// detached or is not set up.
		/// </summary>
		void UpdateTitle(){
			if (!this.IsAdded || _timecardController == null || MyActivity == null)
				return;
			
			String defaultTitle = MyActivity.GetString (Resource.String.dialog_title_loading);
			// The controller picks the title and receives the loading string as its fallback.
			MyActivity.SupportActionBar.Title = _timecardController.UpdateTitle (defaultTitle);
		}

        async Task ChangeTimecardStatus(ENTimecardStatus status, String notes = null)
        {
            try
            {
                ShowLoading(true);
                // Null notes become an empty string before they are sent.
                String annotations = notes ?? string.Empty;
                if(await _timecardController.ChangeTimecardStatus((int)status, annotations))
                {                    
                    // Only a successful change redraws the list, the menu and the title.
                    UpdateView (_timecardController.timecard);
                }
                else
                {
                    // Only a recorded error shows a message, one for its type.
                    if (Utilities.ErrorOcurred != ErrorTypes.None)
                        MyActivity.ShowMessageByErrorType (Utilities.ErrorOcurred);
                }

                // Shown after both success and failure; it is skipped when an exception is thrown.
                MyActivity.ShowStatusMessage();
            }
            catch (Exception ex) {
                ECExceptionManager.ECPrintException(ex, this.Context);
            }finally {
                ShowLoading (false);
            }
        }

        /// <summary>
        /// Called from OnResume and from Refresh; the loading indicator is always cleared in the
        /// finally block.
        /// </summary>
        async Task UpdateTimecard ()
        {
            try
            {
                ShowLoading(true);
                if (await _timecardController.UpdateTimecard ())
                {                    
                    UpdateView (_timecardController.timecard);

                }
                else
                {
                    // A failed load with no recorded error type shows nothing.
                    if (Utilities.ErrorOcurred != ErrorTypes.None)
                        MyActivity.ShowMessageByErrorType(Utilities.ErrorOcurred);
                }//end else
            }
            catch (Exception ex) {
                ECExceptionManager.ECPrintException(ex, this.Context);
            }finally {
                ShowLoading (false);
            }
        }

        void UpdateView(TimecardByShisftsVM  timecard)
        {
            // A new adapter is made each time, so the rows always reflect the latest timecard the
            // controller holds.
            lvTimecardsDetails.Adapter = new TimecardListAdapter (MyActivity, timecard);
            // The menu is rebuilt so that OnCreateOptionsMenu reevaluates which items apply to the
            // new status.
            MyActivity.InvalidateOptionsMenu ();
            UpdateTitle ();
        }

        /// <summary>
        /// Reached from pull-to-refresh and from search submission or clearing in BaseFragment.
        /// </summary>
        public override async Task Refresh ()
        {
            await UpdateTimecard ();
        }
    }
}
