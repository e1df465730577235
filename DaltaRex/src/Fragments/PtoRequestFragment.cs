/*
 * Lets a user pick an absence type, then build and submit a paid-time-off request for it.
 * PtoMainFragment reloads the absence types each time it resumes, and a tap on a row opens
 * PtoRequestFragment with the matching PtoVM. PtoRequestFragment keeps two kinds of dates. One is
 * a pending start/end pair, which the two date labels edit through a shared picker. The other is a
 * list of confirmed ranges, which the add and remove buttons change and the ListView shows. On
 * submit the input is validated, the pending pair is added if it is valid, and the request is
 * posted through MelroRia.Client with the ranges. On success the screen is reset and the back
 * stack is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Selmevik.WebClient;
using PelriTra;
using DaltaRex.Adapters;
using System.Threading.Tasks;


namespace DaltaRex.Fragments
{
    /// <summary>
    /// Form for one absence type; its state lives in fields shared by the click handlers, the
    /// picker callback and the submit handler.
    /// </summary>
    public class PtoRequestFragment : BaseFragment
    {

        View _view;
        TextView lblAbsenceType;
        TextView lblAvailableHours;
        TextView lblFromDate;
        TextView lblToDate;
        EditText tbAbsenceReason;
        EditText tbHours;
        EditText tbMinutes;
        ImageButton btnAddDateInteval;
        ImageButton btnRemoveDateInteval;
        View imagesClickMagnifier;
        ListView lvDateIntervals;
        Button btnSubmit;

        /// <summary>
        /// Supplies the type id and name sent with the request and the hours-available figure shown
        /// at the top.
        /// </summary>
        PtoVM absenceType;

        /// <summary>
        /// Pending range not yet in selectedDates; a value before today means "not chosen yet".
        /// </summary>
        DateTime startDate;
        DateTime endDate;
        /// <summary>
        /// Confirmed ranges, in the order they were added; this list is posted with the request.
        /// </summary>
        List<TimeRange> selectedDates;
        DateRangeListAdapter datesListAdapter;

        /// <summary>
        /// Read later by the shared date-picker callback to decide whether the pick sets the start
        /// date or only the end date.
        /// </summary>
        bool selectingFromDate;
        /// <summary>
        /// Index into selectedDates marked for deletion by a long click; -1 means no row is marked.
        /// </summary>
        int dateToDeletePos;

        public PtoRequestFragment(PtoVM absenceType)
        {
            this.absenceType = absenceType;
            InitDates();
            selectedDates = new List<TimeRange>();
            selectingFromDate = true;
            dateToDeletePos = -1;
        }

        /// <summary>
        /// Sets both dates to yesterday so they fail every "today or later" test: the labels show
        /// placeholder text, and AddDateInterval and Validate reject them until a real date is
        /// picked. Example: today is 10 March, so both become 9 March.
        /// </summary>
        void InitDates()
        {
            startDate = DateTime.Now.AddDays(-1);
            endDate = DateTime.Now.AddDays(-1);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            AddFragmentToGoBack(typeof(PtoMainFragment));
            // Built here, not in the constructor, because it needs Activity.
            datesListAdapter = new DateRangeListAdapter(Activity, selectedDates);

            MyActivity.SupportActionBar.Title = Activity.GetString(Resource.String.pto_create_request);
            _view = inflater.Inflate(Resource.Layout.PtoRequest, null);

            lblAbsenceType = _view.FindViewById<TextView>(Resource.Id.lblAbsenceType);
            lblAvailableHours = _view.FindViewById<TextView>(Resource.Id.lblAvailableHours);
            lblFromDate = _view.FindViewById<TextView>(Resource.Id.lblFromDate);
            lblToDate = _view.FindViewById<TextView>(Resource.Id.lblToDate);
            tbAbsenceReason = _view.FindViewById<EditText>(Resource.Id.tbAbsenceReason);
            tbHours = _view.FindViewById<EditText>(Resource.Id.tbHours);
            tbMinutes = _view.FindViewById<EditText>(Resource.Id.tbMinutes);
            btnAddDateInteval = _view.FindViewById<ImageButton>(Resource.Id.btnAddDateInteval);
            btnRemoveDateInteval = _view.FindViewById<ImageButton>(Resource.Id.btnRemoveDateInteval);
            lvDateIntervals = _view.FindViewById<ListView>(Resource.Id.lvDateIntervals);
            btnSubmit = _view.FindViewById<Button>(Resource.Id.btnSubmit);
            imagesClickMagnifier = _view.FindViewById(Resource.Id.imagesClickMagnifier);

            lblAbsenceType.Text = string.Format("{0}: {1}", Activity.GetString(Resource.String.pto_absence_type), absenceType.AbsenceTypeName);
            lblAvailableHours.Text = string.Format("{0}: {1}", Activity.GetString(Resource.String.pto_hours_available), absenceType.HoursAvailable.DecimalHoursToString());

            // Both labels open the same picker; the flag is set first because the picker callback
            // reads it only after the user confirms.
            lblFromDate.Click += (object sender, EventArgs e) =>
            {
                selectingFromDate = true;
                SelectDate();
            };

            lblToDate.Click += (object sender, EventArgs e) =>
            {
                selectingFromDate = false;
                SelectDate();
            };

            btnAddDateInteval.Click += btnAddDateInteval_Click;
            btnRemoveDateInteval.Click += btnRemoveDateInteval_Click;
            imagesClickMagnifier.Click += imagesClickMagnifier_Click;
            // The screen starts in add mode, with the remove button hidden.
            ShowBtnAddDateInterval();

            lvDateIntervals.Adapter = datesListAdapter;
            lvDateIntervals.ChoiceMode = ChoiceMode.Single;
            lvDateIntervals.ItemLongClick += lvDateIntervals_ItemLongClick;

            btnSubmit.Click += btnSubmit_Click;

            return _view;
        }

        void ShowBtnAddDateInterval()
        {
            btnRemoveDateInteval.Visibility = ViewStates.Gone;
            btnAddDateInteval.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The first long click on a row marks it, swaps the add button for the remove button and
        /// grays the row. A second long click on the same row clears the mark and rebuilds the
        /// list, which redraws the rows without the gray background.
        /// </summary>
        void lvDateIntervals_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            if (dateToDeletePos != e.Position)
            {
                dateToDeletePos = e.Position;
                btnRemoveDateInteval.Visibility = ViewStates.Visible;
                btnAddDateInteval.Visibility = ViewStates.Gone;
                e.View.SetBackgroundColor(Color.LightGray);
            }
            else
            {
                dateToDeletePos = -1;
                ShowBtnAddDateInterval();
                UpdateDatesListView();
            }
        }

        void btnAddDateInteval_Click(object sender, EventArgs e)
        {
            AddDateInterval();
        }

        /// <summary>
        /// Adds the pending range only if it starts today or later and does not end before it
        /// starts; otherwise nothing happens and no message is shown. Example with today as the
        /// 10th: 12th to 14th is added, and 12th to 11th is ignored. After an add, the pending pair
        /// goes back to yesterday, so the labels show their placeholders again.
        /// </summary>
        void AddDateInterval()
        {
            if (startDate.Date >= DateTime.Now.Date && endDate.Date >= startDate.Date)
            {
                selectedDates.Add(new TimeRange() { StartDate = startDate, EndDate = endDate });
                UpdateDatesListView();
                InitDates();
                UpdateDateLables();
            }
        }

        /// <summary>
        /// Does nothing unless a row was marked by a long click; after removing, the screen returns
        /// to add mode.
        /// </summary>
        void btnRemoveDateInteval_Click(object sender, EventArgs e)
        {
            if (dateToDeletePos != -1)
            {
                selectedDates.RemoveAt(dateToDeletePos);
                dateToDeletePos = -1;
                ShowBtnAddDateInterval();
                UpdateDatesListView();
            }
        }

        /// <summary>
        /// Forwards a tap on the larger area to whichever of the add and remove buttons is
        /// currently visible.
        /// </summary>
        void imagesClickMagnifier_Click(object sender, EventArgs e)
        {
            if (btnAddDateInteval.Visibility == ViewStates.Visible)
            {
                btnAddDateInteval_Click(sender, e);
            }
            else
            {
                if (btnRemoveDateInteval.Visibility == ViewStates.Visible)
                {
                    btnRemoveDateInteval_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// A new adapter is built over the current selectedDates field, so the list follows
        /// ClearScreen when it replaces the list object.
        /// </summary>
        void UpdateDatesListView()
        {
            datesListAdapter = new DateRangeListAdapter(Activity, selectedDates);
            lvDateIntervals.Adapter = datesListAdapter;
        }

        /// <summary>
        /// Opens a date picker limited to today and later; the callback stores the chosen day in
        /// startDate or endDate and refreshes the labels.
        /// </summary>
        void SelectDate()
        {
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;

            DatePickerDialog picker = new DatePickerDialog(Activity, delegate (object o, DatePickerDialog.DateSetEventArgs dateSetEvenArgs)
            {
                // Android reports months zero-based, hence the +1; the time is set to midnight.
                DateTime date = new DateTime(dateSetEvenArgs.Year, dateSetEvenArgs.MonthOfYear + 1, dateSetEvenArgs.DayOfMonth, 0, 0, 0);

                // Choosing a start date also moves the end date, so a single-day range is the
                // default. Choosing an end date moves only the end, which can then fall before the
                // start, and AddDateInterval and Validate reject that.
                if (selectingFromDate)
                {
                    startDate = date;
                    endDate = date;
                }
                else
                {
                    endDate = date;
                }

                UpdateDateLables();
            }, year, month, day);

            picker.DatePicker.DateTime = DateTime.Now;
            // Past days cannot be chosen in the picker.
            picker.DatePicker.MinDate = DateTime.Now.Date.ToMls1970();

            picker.Show();
        }

        void UpdateDateLables()
        {
            // A date before today, such as the yesterday sentinel, shows the placeholder string
            // instead of "MMM dd".
            lblFromDate.Text = startDate.Date >= DateTime.Now.Date ? startDate.ToString("MMM dd") : Activity.GetString(Resource.String.pto_from_date);
            lblToDate.Text = endDate.Date >= DateTime.Now.Date ? endDate.ToString("MMM dd") : Activity.GetString(Resource.String.pto_to_date);
        }

        /// <summary>
        /// Submit flow: validate, fold the pending pair into the list, post, then reset on success;
        /// the loading indicator is cleared in finally on every path.
        /// </summary>
        async void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                ShowLoading(true);

                int hours, minutes;
                if (Validate(out hours, out minutes))
                {
                    // Adds the pending pair so the last range need not be added by hand. If ranges
                    // already exist and the pending pair is invalid, it is skipped without a
                    // message.
                    AddDateInterval();

                    // TotalHours converts the hours and minutes to decimal hours; for example, 7
                    // and 45 give 7.75.
                    var pto = new AbsencesRequest()
                    {
                        Note = tbAbsenceReason.Text,
                        TotalHours = new TimeSpan(hours, minutes, 0).TotalHours,
                        Type = absenceType.AbsenceTypeID,
                        TypeName = absenceType.AbsenceTypeName,
                        Absence_Requests_Subject = GetString(Resource.String.Absence_Requests_Subject),
                        Absence_Requests_Template = GetString(Resource.String.Absence_Requests_Template)
                    };

                    // The screen is cleared only on a true result, but the status message is shown
                    // either way.
                    if (await MelroRia.Client.PostCreatedAbsenceRequestAsync(pto, selectedDates))
                    {
                        ClearScreen();
                    }
                    MyActivity.ShowStatusMessage();
                }
            }
            catch (Exception ex)
            {
                ex.ECPrintException(Context);
                return;
            }
            finally
            {
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Restores the default 08:00 duration, empties the reason and dates, then leaves the
        /// screen by popping the back stack.
        /// </summary>
        void ClearScreen()
        {
            tbHours.Text = "08";
            tbMinutes.Text = "00";
            tbAbsenceReason.Text = string.Empty;
            InitDates();
            selectedDates = new List<TimeRange>();
            UpdateDatesListView();
            FragmentManager.PopBackStack();
        }

        /// <summary>
        /// Runs its checks in order (reason, hours, minutes, dates), and the first failure shows a
        /// message and returns false. The out values are meaningful only when it returns true.
        /// </summary>
        bool Validate(out int hour, out int minute)
        {
            hour = -1;
            minute = -1;

            // Only spaces are trimmed, so a reason made only of tabs or newlines passes.
            if (string.IsNullOrEmpty(tbAbsenceReason.Text.Trim(' ')))
            {
                MyActivity.ShowMessage(Activity.GetString(Resource.String.validation_error_title), string.Format("{0}: {1}", Activity.GetString(Resource.String.pto_absence_reason), Activity.GetString(Resource.String.field_required)));
                return false;
            }

            if (!int.TryParse(tbHours.Text, out hour))
            {
                MyActivity.ShowMessage(Activity.GetString(Resource.String.error_title), Activity.GetString(Resource.String.numbers_only));
                return false;
            }
            // 24 is allowed, and the minutes are added on top; for example, 24 and 30 give 24.5
            // hours.
            if (hour < 0 || hour > 24)
            {
                MyActivity.ShowMessage(Activity.GetString(Resource.String.error_title), "0 - 24");
                return false;
            }

            if (!int.TryParse(tbMinutes.Text, out minute))
            {
                MyActivity.ShowMessage(Activity.GetString(Resource.String.error_title), Activity.GetString(Resource.String.error_enter_number));
                return false;
            }
            if (minute < 0 || minute > 59)
            {
                MyActivity.ShowMessage(Activity.GetString(Resource.String.error_title), "0 - 59");
                return false;
            }

            // The pending pair is checked only when no range has been added yet, because then it
            // is the only range the request can carry.
            if (selectedDates.Count == 0)
            {
                if (startDate.Date < DateTime.Now.Date || endDate.Date < startDate.Date)
                {
                    MyActivity.ShowMessage(Activity.GetString(Resource.String.validation_error_title), string.Format("{0}: {1}", Activity.GetString(Resource.String.pto_absence_reason), Activity.GetString(Resource.String.pto_dates_not_valid)));
                    return false;
                }
            }

            return true;
        }
    }//end PtoRequestFragment

    /// <summary>
    /// Lists the absence types the user can request; a tap opens the request form, and the menu
    /// opens the history activity.
    /// </summary>
    public class PtoMainFragment : BaseFragment
    {

        View _view;
        ListView lvAbsenceTypes;

        /// <summary>
        /// Kept so the item-click handler can find the PtoVM for the tapped row.
        /// </summary>
        List<PtoVM> data;
        PtoAbsenceTypesListAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            MyActivity.SupportActionBar.SetTitle(Resource.String.pto);
            _view = inflater.Inflate(Resource.Layout.PtoMain, null);
            lvAbsenceTypes = _view.FindViewById<ListView>(Resource.Id.lvAbsenceTypes);
            lvAbsenceTypes.ChoiceMode = ChoiceMode.Single;
            lvAbsenceTypes.ItemClick += lvAbsenceTypes_ItemClick;

            SetHasOptionsMenu(true);
            return _view;
        }


        void lvAbsenceTypes_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            e.ECSetBackgroundColorClick();

            // e.Id is the adapter's item id, compared against AbsenceTypeID. SingleOrDefault
            // yields null when no entry matches and throws when more than one matches.
            MyActivity.ShowFragment(new PtoRequestFragment(data.SingleOrDefault(d => d.AbsenceTypeID == e.Id)));
        }

        /// <summary>
        /// The list is hidden while loading and shown again only when data arrives. A null result
        /// shows a message for Utilities.ErrorOcurred unless it is OfflineMode.
        /// </summary>
        public override async Task Refresh()
        {
            try
            {
                ShowLoading(true);
                lvAbsenceTypes.Visibility = ViewStates.Gone;

                data = await MelroRia.Client.GetPtoAbsenceTypesAsync();
                if (data != null)
                {
                    lvAbsenceTypes.Visibility = ViewStates.Visible;
                    adapter = new PtoAbsenceTypesListAdapter(Activity, data);
                    lvAbsenceTypes.Adapter = adapter;
                }
                else
                {
                    if (PelriTra.Utilities.ErrorOcurred != ErrorTypes.OfflineMode)
                    {
                        (Activity as BaseActivity).ShowMessageByErrorType(PelriTra.Utilities.ErrorOcurred);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ECPrintException(Context, "PtoMainFragment Refresh");
            }
            finally
            {
                ShowLoading(false);
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing first keeps only this fragment's items when the menu is rebuilt.
            menu.Clear();
            inflater.Inflate(Resource.Menu.pto, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.pto_history)
            {
                StartActivity(new Android.Content.Intent(Activity, typeof(PtoHistoryActivity)));
            }

            // Returns true for every item, whether or not it was the history item.
            return true;
        }

        /// <summary>
        /// Reloads on every resume, so the list is current after coming back from the request form
        /// or the history screen.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            await Refresh();
        }

    }//end PtoMainFragment


}//end namspace
