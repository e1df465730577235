/*
 * A fragment lists one timesheet's entries, reloads them from the web client each time it resumes,
 * and offers status actions (submit, approve, refuse, undo, for employee and manager) through an
 * options menu filtered by TimeSheetController's button rules. OnCreateView wires the list,
 * registers a back target and builds the controller from the administrator preference, _currentPos
 * and _employeeID. getTimeSheet stores each fetched timesheet both in _timeSheeWrap and in the
 * controller's container, which the menu and CanEditTimeSheet then read. Deleting an entry posts
 * the whole timesheet without it, and on success shows a fresh instance of this fragment. Status
 * changes go through the controller and then reload through AddNewPage.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DaltaRex.Fragments;
using Android.Support.V7.App;
using PelriTra;
using Java.Lang;
using DaltaRex.Adapters;
using Selmevik.WebClient;
using Android.Text;
using static PelriTra.TimeSheetController;

namespace DaltaRex
{
    public class TimeSheetDetailsFragment : BaseFragment, IPagedListViewContainer
    {
        ListView _listViewTimeSheet;
        /// <summary>
        /// Last fetched timesheet, null until getTimeSheet gets a result; the list adapter is built
        /// on its Entries, and the delete, edit and add paths all work on this same object.
        /// </summary>
        TimeSheetVM _timeSheeWrap;
        /// <summary>
        /// Guards AddNewPage against overlapping loads; it is set before the fetch and cleared in a
        /// finally block.
        /// </summary>
        public bool isLoading { get; set; }
        /// <summary>
        /// Only Refresh sets this, always to false; AddNewPage does nothing while it is true.
        /// </summary>
        public bool LastRowReached { get; protected set; }
        public string _employeeID { get; set; }
        public string _employeeName { get; set; }
        /// <summary>
        /// Offset sent as desviation in the fetch filter and passed to the controller; above zero
        /// it strips every status item from the menu and, with the post-entries permission, keeps a
        /// non-Pending timesheet editable.
        /// </summary>
        public int _currentPos { get; set; }
        TimeSheetController _timeSheetController;
        /// <summary>
        /// When true the back target is the container fragment; the delete path sets it on the
        /// replacement fragment.
        /// </summary>
        public bool WasTimeSheetTotal { get; set; }
        ENUserRole _enumUserRole;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.fragment_timesheetdetails, null);
            _listViewTimeSheet = view.FindViewById<ListView>(Resource.Id.timesheetDetails_listview_log);
            _listViewTimeSheet.ItemClick += _listViewTimeSheet_ItemClick;

            // The back target depends on how the fragment was opened: the container fragment with
            // currentPos raised by 500 (2 becomes 502), else the user list when an employee id was
            // given, else nothing is registered.
            if (WasTimeSheetTotal)
            {
                MyActivity.AddFragmentToGoBack(new TimeSheetContainerFragment() { SelectedEmployeeId = _employeeID, employeeName = _employeeName, currentPos = this._currentPos + 500 });
            }
            else if (!string.IsNullOrEmpty(_employeeID))
            {
                MyActivity.AddFragmentToGoBack(typeof(TimeSheetUserListFragment));
            }

            // The role comes from a stored preference; the controller receives role, position and
            // employee id once per view creation.
            bool isAdminUser = this._preference.GetBoolean("pref_key_is_administrator");
            _enumUserRole = isAdminUser ? ENUserRole.Admin : ENUserRole.Employee;
            _timeSheetController = new TimeSheetController(_enumUserRole, _currentPos, _employeeID);
            _timeSheetController.EmailBodyTemplate = GetString(Resource.String.timesheet_mail_tamplate_body);
            _timeSheetController.EmailSubjetTemplate = GetString(Resource.String.timesheet_mail_tamplate_title);
            // Makes OnCreateOptionsMenu run; getTimeSheet invalidates the menu after each fetch so
            // it is rebuilt from the new status.
            SetHasOptionsMenu(true);
            return view;
        }


        /// <summary>
        /// Opens the editor in edit mode on the clicked row's position, with the current edit
        /// permission and the shared timesheet object.
        /// </summary>
        void _listViewTimeSheet_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            MyActivity.ShowFragment(new TimeSheetAddFragment(this._timeSheeWrap, true, e.Position, CanEditTimeSheet(), _employeeID));
        }

        /// <summary>
        /// Raised through the adapter's _LogToDelete event; returns silently when no timesheet is
        /// loaded, otherwise asks for confirmation and does the work in the dialog callback.
        /// </summary>
        private void OnDeleteTimeSheet(int identificator)
        {
            try
            {
                if (_timeSheeWrap == null)
                {
                    return;
                }

                MyActivity.ShowMessage(Resource.String.TimeSheetEntry_DeleteTitle, Resource.String.TimeSheetEntry_DeleteMessage, Resource.String.Message_OK, async (a, b) =>
                {
                    // The delete sends the whole timesheet back with the chosen entry removed from
                    // the local list; a failed post puts it back. Desviation and ProjectId are set
                    // on the same object before posting.
                    _timeSheeWrap.Desviation = this._currentPos;
                    var entries = _timeSheeWrap.Entries;
                    // Index and matching entries are captured before RemoveAll so a failed post
                    // can restore them; with ids [4,7,9] and 7 deleted, index is 1 and failure
                    // reinserts 7 there, giving [4,7,9] again. No match gives -1, and nothing is
                    // removed or restored.
                    int index = entries.FindIndex(x => x.Identificator == identificator);
                    var removed = entries.FindAll(x => x.Identificator == identificator);
                    _timeSheeWrap.Entries.RemoveAll(x => x.Identificator == identificator);
                    _timeSheeWrap.ProjectId = -1;
                    var editSuccess = await MelroRia.Client.PostAddTimeSheetAsync(_timeSheeWrap);
                    if (editSuccess)
                    {
                        // On success the fragment is replaced rather than reloaded in place,
                        // keeping position and employee and marking WasTimeSheetTotal so Back
                        // leads to the container fragment.
                        this.MyActivity.ShowFragment(new TimeSheetDetailsFragment()
                        {
                            _currentPos = this._currentPos,
                            _employeeID = this._employeeID,
                            _employeeName = this._employeeName,
                            WasTimeSheetTotal = true
                        });

                        this.MyActivity.ShowMessageSnackbar(Resource.String.TimeSheetEntry_DeleteSuccess);
                    }
                    else if (index >= 0)
                    {
                        entries.InsertRange(index, removed);
                    }

                });
            }
            catch (System.Exception ec)
            {
                ECExceptionManager.ECPrintException(ec, Context);
            }
        }

        /// <summary>
        /// Reloads every time the fragment resumes, including the first time it is shown.
        /// </summary>
        public async override void OnResume()
        {
            base.OnResume();
            await Refresh();
        }

        /// <summary>
        /// Resets the paging state (currentPage is the base class's counter) before loading.
        /// </summary>
        public override async Task Refresh()
        {
            this.currentPage = 1;
            this.LastRowReached = false;
            await AddNewPage();
        }

        /// <summary>
        /// Fetches the whole timesheet and replaces the adapter rather than appending rows; it
        /// returns at once while a load is running or LastRowReached is set.
        /// </summary>
        public async Task AddNewPage()
        {
            if (!isLoading && !LastRowReached)
            {
                this.ShowLoading(true);
                try
                {
                    isLoading = true;
                    bool getTimeSheetSuccess = await getTimeSheet();
                    if (getTimeSheetSuccess)
                    {
                        // The list and title are touched only on the UI thread, and nothing is
                        // changed when the fetch gave a null timesheet.
                        MyActivity.RunOnUiThread(() =>
                        {
                            if (_timeSheeWrap != null)
                            {
                                // Saves scroll state: the first visible row and its top offset
                                // past the padding, e.g. a child at Top 30 with PaddingTop 10
                                // gives 20, which SetSelectionFromTop restores after the swap.
                                int index = _listViewTimeSheet.FirstVisiblePosition;

                                View v = _listViewTimeSheet.GetChildAt(0);
                                int top = (v == null) ? 0 : (v.Top - _listViewTimeSheet.PaddingTop);
                                var adapter = new TimeSheetListAdapter(this.Activity, _timeSheeWrap.Entries, this.CanEditTimeSheet());
                                // Each rebuild makes a new adapter and subscribes its delete
                                // event; the previous adapter is replaced.
                                adapter._LogToDelete += _adapter__LogToDelete;
                                _listViewTimeSheet.Adapter = adapter;

                                // When the first visible row is index 0 no call is made and the
                                // new adapter starts at the top.
                                if (index > 0)
                                {
                                    _listViewTimeSheet.SetSelectionFromTop(index, top);
                                }

                                if (this._timeSheeWrap != null)
                                {
                                    this.SetTitle(_timeSheeWrap.DatePeriod);
                                }
                            }

                        });
                    }
                }
                catch (System.Exception ec)
                {
                    ECExceptionManager.ECPrintException(ec, Context);
                }
                finally
                {
                    this.isLoading = false;
                    this.ShowLoading(false);
                }
            }
        }

        private void _adapter__LogToDelete(int identificator)
        {
            OnDeleteTimeSheet(identificator);
        }

        /// <summary>
        /// Returns true whenever the fetch did not throw, even for a null result; exceptions are
        /// logged and give false.
        /// </summary>
        private async Task<bool> getTimeSheet()
        {
            bool processGetTimeShett = false;
            try
            {
                ShowLoading(true);
                var filter = new TimeSheetFilter()
                {
                    userid = string.IsNullOrEmpty(_employeeID) ? Globals.LoggedInUserData.EmployeeID : _employeeID,
                    desviation = _currentPos
                };

                _timeSheeWrap = await MelroRia.Client.GetTimeSheetListAsync(filter);
                // Keeps the controller's container in step so its button checks and
                // CanEditTimeSheet see the fresh status.
                this._timeSheetController._timeSheetContainer = _timeSheeWrap;
                this.MyActivity.InvalidateOptionsMenu();
                processGetTimeShett = true;
            }
            catch (System.Exception ec)
            {
                ECExceptionManager.ECPrintException(ec, Context);
            }
            finally
            {
                this.ShowLoading(false);
            }

            return processGetTimeShett;
        }

        /// <summary>
        /// Three outcomes: above zero, the menu is inflated with all eight status items removed and
        /// the add item left unchecked; otherwise, if the controller allows options, each status
        /// item stays only when its button rule passes and add needs edit rights; otherwise the
        /// menu stays empty.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();

            if (this._currentPos > 0)
            {
                inflater.Inflate(Resource.Menu.menu_timesheetdetails, menu);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_refuse);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_submit);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_approve);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_remove);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_remove_approve_manager);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_remove_manager);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_approve_manager);
                menu.RemoveItem(Resource.Id.timesheetDetails_menu_refuse_manager);
            }
            else if (this._timeSheetController.CanShowOptions())
            {
                inflater.Inflate(Resource.Menu.menu_timesheetdetails, menu);
                if (!_timeSheetController.ShowButtonFor(ButtonType.btnReviewEmployee))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_submit); }

                if (!_timeSheetController.ShowButtonFor(ButtonType.btnApproveEmployee))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_approve); }

                if (!_timeSheetController.ShowButtonFor(ButtonType.btnDisapproveEmployee))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_refuse); }

                if (!_timeSheetController.ShowButtonFor(ButtonType.btnUndoEmployee))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_remove); }

                // Admin rules map crosswise to item ids: review keeps approve_manager, approve
                // keeps remove_manager, undo keeps remove_approve_manager.
                if (!_timeSheetController.ShowButtonFor(ButtonType.btnReviewAdmin))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_approve_manager); }

                if (!_timeSheetController.ShowButtonFor(ButtonType.btnApproveAdmin))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_remove_manager); }

                if (!_timeSheetController.ShowButtonFor(ButtonType.btnDisapproveAdmin))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_refuse_manager); }

                if (!_timeSheetController.ShowButtonFor(ButtonType.btnUndoAdmin))
                { menu.RemoveItem(Resource.Id.timesheetDetails_menu_remove_approve_manager); }

                if (!CanEditTimeSheet())
                {
                    menu.RemoveItem(Resource.Id.timesheetDetails_menu_add);
                }
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Status items run ChangeTimecardStatus on the UI thread; open and close do nothing, and
        /// the base result is always returned.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.timesheetDetails_menu_submit:

                    MyActivity.RunOnUiThread(async () =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.Reviewed);
                    });
                    break;
                case Resource.Id.timesheetDetails_menu_approve:
                    MyActivity.RunOnUiThread(async () =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.ApprovedByEmployee);
                    });
                    break;
                case Resource.Id.timesheetDetails_menu_refuse:

                    // The refuse items first show a dialog holding an EditText; its text at
                    // confirmation becomes the reason sent with the new status.
                    EditText notesSubmitted = new EditText(Context);
                    ShowMessage(Resource.String.TimeSheetDetails_Locked_Reason, editView: notesSubmitted, callBack: async (a, b) =>
                     {
                         await ChangeTimecardStatus(ENTimecardStatus.DisapprovedByEmployee, notesSubmitted.Text);
                     });
                    break;
                case Resource.Id.timesheetDetails_menu_remove:
                    MyActivity.RunOnUiThread(async () =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.None);
                    });
                    break;
                case Android.Resource.Id.Home:
                    MyActivity.OnBackPressed();
                    break;
                // The manager approve item sends the same Reviewed code as the employee submit
                // item.
                case Resource.Id.timesheetDetails_menu_approve_manager:
                    MyActivity.RunOnUiThread(async () =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.Reviewed);
                    });
                    break;
                // The manager recall item sends ApprovedByManager.
                case Resource.Id.timesheetDetails_menu_remove_manager:
                    MyActivity.RunOnUiThread(async () =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.ApprovedByManager);
                    });
                    break;
                case Resource.Id.timesheetDetails_menu_refuse_manager:
                    EditText notesRejected = new EditText(Context);
                    ShowMessage(Resource.String.TimeSheetDetails_Locked_Reason, editView: notesRejected, callBack: async (a, b) =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.DisapprovedByManager, notesRejected.Text);

                    });
                    break;
                // The manager remove-approval item sends the same None (undo) code as the
                // employee item.
                case Resource.Id.timesheetDetails_menu_remove_approve_manager:
                    MyActivity.RunOnUiThread(async () =>
                    {
                        await ChangeTimecardStatus(ENTimecardStatus.None);
                    });
                    break;
                case Resource.Id.timesheetDetails_menu_add:
                    // Add opens the editor in new-entry mode with position -1.
                    MyActivity.ShowFragment(new TimeSheetAddFragment(this._timeSheeWrap, false, -1, CanEditTimeSheet(), _employeeID));
                    break;
                case Resource.Id.timesheetDetails_menu_open:
                    break;
                case Resource.Id.timesheetDetails_menu_close:
                    break;
                default:
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Sends the status as its integer code with the notes, null becoming an empty string,
        /// through the controller.
        /// </summary>
        private async Task ChangeTimecardStatus(ENTimecardStatus status, string notes = null)
        {
            try
            {
                this.ShowLoading(true);

                string reason = notes != null ? notes : string.Empty;
                bool success = await this._timeSheetController.ChangeTimecardStatus((int)status, reason);

                if (success)
                {
                    // Reloads through AddNewPage, not Refresh, so the reload is skipped if a load
                    // is already running or LastRowReached is set.
                    await this.AddNewPage();
                }
                else
                {
                    // A failure shows a message only when Utilities.ErrorOcurred records an error
                    // type; ShowStatusMessage runs after both outcomes.
                    if (Utilities.ErrorOcurred != PelriTra.ErrorTypes.None)
                        this.MyActivity.ShowMessageByErrorType(Utilities.ErrorOcurred);
                }

                this.MyActivity.ShowStatusMessage();
            }
            catch (System.Exception ecExcep)
            {
                ECExceptionManager.ECPrintException(ecExcep, Context);
            }
            finally
            {
                this.ShowLoading(false);
            }
        }

        /// <summary>
        /// Editable only after a timesheet is loaded; each later rule can only switch the result to
        /// false, except the post-entries exception for non-Pending status. Example: an admin,
        /// Approved status, post-entries allowed, _currentPos 2, period 0, ManagerCanEditTimeSheet
        /// false: the exception gives true, then the admin rule gives false.
        /// </summary>
        public bool CanEditTimeSheet()
        {
            if (this._timeSheetController._timeSheetContainer == null)
            {
                return false;
            }

            var canEdit = true;
            if (this._timeSheetController._timeSheetContainer.EnumTimercadStatus != ENTimecardStatus.Pending)
            {
                canEdit = false;
                // A timesheet that is no longer Pending stays editable only when the user may
                // post entries and _currentPos is above zero.
                if (Globals.LoggedInUserData.TimeSheetAllowPostEntries && _currentPos > 0)
                {
                    canEdit = true;
                }
            }

            // A controller period below -1, such as -2, blocks editing whatever the status.
            if (_timeSheetController._period < -1)
            {
                canEdit = false;
            }

            if (_timeSheetController._enumUserRole == ENUserRole.Admin && !_timeSheetController._timeSheetContainer.ManagerCanEditTimeSheet)
            {
                canEdit = false;
            }
            return canEdit;
        }
    }
}
