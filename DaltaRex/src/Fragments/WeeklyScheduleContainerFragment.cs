/*
 * Hosts two pagers: one shows weekly schedules and one shows time cards. It also holds a settings
 * screen and the page that shows one pay period's time card totals. Each pager gets an adapter
 * built on the child fragment manager and starts on a middle page, 250 for weeks and 500 for time
 * cards. A page's distance from that start is the week or period offset. Menu items or buttons
 * move the pager one page at a time, and each PageSelected handler writes the reached page back to
 * currentPos. That value then drives the action bar title or the state of the Next button.
 * TimeCardFragment loads the totals for its stored position and employee through MelroRia.Client
 * and fills its labels.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Selmevik.WebClient;
using PelriTra;
using DaltaRex.Adapters;
using System.Threading.Tasks;

namespace DaltaRex.Fragments
{
    /// <summary>
    /// Pages through weeks of the schedule; the action bar title shows the date range of the
    /// selected week.
    /// </summary>
    public class WeeklyScheduleContainerFragment : BaseFragment
    {

        Android.Support.V4.View.ViewPager viewPager;
        SchedulePagerAdapter adapter;
        Android.Views.View view;
        /// <summary>
        /// Page last reported by PageSelected or moved by the menu; page 250 is offset 0.
        /// </summary>
        int currentPos;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = inflater.Inflate(Resource.Layout.fragment_containers_layout, null);

            viewPager = view.FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.myViewPager);
            viewPager.SetPageTransformer(true, new ZoomOutPageTransformer());

            // The title is computed from the page minus 250; for example, page 252 gives offset 2
            // and page 248 gives offset -2.
            viewPager.PageSelected += delegate (object sender, Android.Support.V4.View.ViewPager.PageSelectedEventArgs ea)
            {
                currentPos = ea.Position;

                SetActionBarTitle(currentPos - 250);
            };

            Init(false);
            SetHasOptionsMenu(true);
            return view;
        }

        /// <summary>
        /// Creates a fresh adapter and jumps to page 250; at view creation the jump is not
        /// animated.
        /// </summary>
        void Init(bool animated)
        {
            adapter = new SchedulePagerAdapter(ChildFragmentManager);
            viewPager.Adapter = adapter;
            viewPager.SetCurrentItem(250, animated);
        }

        /// <summary>
        /// CalculateWeeks returns the start date and sets dateTo through its out parameter; both
        /// are shown in "MMM dd" form, joined by " - ".
        /// </summary>
        void SetActionBarTitle(int pos)
        {
            DateTime dt = DateTime.Now;
            DateTime dateTo = dt;
            dt = Utilities.CalculateWeeks(pos, dt, out dateTo);

            MyActivity.SupportActionBar.Title = String.Format("{0:MMM dd} - {1:MMM dd}", dt, dateTo);

        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing first keeps only this fragment's items when the menu is rebuilt.
            menu.Clear();
            inflater.Inflate(Resource.Menu.weekly_schedule, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// "Next" raises the position and "Back" lowers it: position minus 250 is the week offset
        /// that CalculateWeeks uses, and a positive offset is a later week.
        /// </summary>
        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            if (item.ItemId == Resource.Id.WeeklyScheduleNext)
            {
                currentPos++;
                viewPager.SetCurrentItem(currentPos, true);

            }
            else if (item.ItemId == Resource.Id.WeeklyScheduleBack)
            {
                currentPos--;
                viewPager.SetCurrentItem(currentPos, true);
            }
            // After moving the pager, the item is still passed on to the base handler.
            return base.OnOptionsItemSelected(item);
        }
    }



    /// <summary>
    /// Preference screen built entirely from the settings_preference XML resource.
    /// </summary>
    class SettingsFragment : Android.Preferences.PreferenceFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AddPreferencesFromResource(Resource.Xml.settings_preference);
        }
    }


    /// <summary>
    /// Pages through time cards for the signed-in user or for a chosen employee. Page 500 is the
    /// newest, and Next is disabled there.
    /// </summary>
    public class TimecardContainerFragment : BaseFragment
    {
        Android.Support.V4.View.ViewPager viewPager;
        TimecardPagerAdapter adapter;
        Android.Views.View view;
        /// <summary>
        /// Public so a caller can open the pager on a given page; 0 is treated as "not set", and
        /// Init then uses 500.
        /// </summary>
        public int currentPos { get; set; }
        Button btnPrev;
        Button btnNext;

        View viewLeft;
        View viewRigth;

        /// <summary>
        /// When SelectedEmployeeId is set, the pages show that employee and the title is this name;
        /// when it is empty, the pages show the user's own cards.
        /// </summary>
        public string employeeName { get; set; }
        public string SelectedEmployeeId { get; set; }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A back target and the employee title are set only when viewing another employee.
            if (!string.IsNullOrEmpty(SelectedEmployeeId))
            {
                AddFragmentToGoBack(typeof(EmployeeSelectorFragment));
                MyActivity.SupportActionBar.Title = employeeName;
            }

            view = inflater.Inflate(Resource.Layout.fragment_containers_layout, null);

            viewPager = view.FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.myViewPager);
            btnPrev = view.FindViewById<Button>(Resource.Id.btnPrev);
            btnNext = view.FindViewById<Button>(Resource.Id.btnNext);
            viewLeft = view.FindViewById(Resource.Id.viewLeft);
            viewRigth = view.FindViewById(Resource.Id.viewRigth);

            viewPager.SetPageTransformer(true, new ZoomOutPageTransformer());

            // Example: at page 499, Next moves to 500, this handler sees 500 and disables Next;
            // moving back to 499 enables it again.
            viewPager.PageSelected += delegate (object sender, Android.Support.V4.View.ViewPager.PageSelectedEventArgs ea)
            {
                currentPos = ea.Position;

                if (currentPos == 500)
                {
                    DisableNext();
                }
                else
                {
                    EnableNext();
                }
            };


            Init(false);
            SetHasOptionsMenu(true);

            // Both buttons are made visible here. The side areas viewLeft and viewRigth forward
            // taps to the same handlers, giving a larger target.
            btnPrev.Visibility = ViewStates.Visible;
            btnPrev.Click += btnPrev_Click;
            viewLeft.Click += btnPrev_Click;

            btnNext.Visibility = ViewStates.Visible;
            btnNext.Click += btnNext_Click;
            viewRigth.Click += btnNext_Click;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Set again on each resume, not only at creation. Without an employee id, the two
            // strings are joined with a space.
            string title = string.IsNullOrEmpty(SelectedEmployeeId) ? GetString(Resource.String.my) + " " + MyActivity.GetString(Resource.String.card) : employeeName;
            MyActivity.SupportActionBar.Title = title;
        }

        /// <summary>
        /// The right tap area is disabled along with the button, so neither can move past page 500.
        /// </summary>
        void DisableNext()
        {
            btnNext.SetBackgroundResource(Resource.Drawable.timecard_right_gray);
            btnNext.Enabled = false;
            viewRigth.Enabled = false;
        }

        void EnableNext()
        {
            btnNext.SetBackgroundResource(Resource.Drawable.timecard_right);
            btnNext.Enabled = true;
            viewRigth.Enabled = true;
        }

        /// <summary>
        /// Moves one page forward; PageSelected then records the page actually reached.
        /// </summary>
        void btnNext_Click(object sender, System.EventArgs e)
        {
            currentPos++;
            viewPager.SetCurrentItem(currentPos, true);
        }

        void btnPrev_Click(object sender, System.EventArgs e)
        {

            currentPos--;
            viewPager.SetCurrentItem(currentPos, true);
        }

        /// <summary>
        /// EmployeeId is given to the adapter before it is attached, so the pages are built for the
        /// right employee.
        /// </summary>
        void Init(bool animated)
        {
            adapter = new TimecardPagerAdapter(ChildFragmentManager)
            {
                EmployeeId = SelectedEmployeeId
            };

            viewPager.Adapter = adapter;

            // A preset currentPos is kept; for example, 497 reopens three pages before the newest,
            // while 0 starts at 500.
            int cur = currentPos == 0 ? 500 : currentPos;
            viewPager.SetCurrentItem(cur, animated);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            menu.Clear();
            inflater.Inflate(Resource.Menu.timecard_container, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.timecard)
            {

                // The offset from the newest page is passed to the detail view; for example, page
                // 498 gives -2.
                int pos = currentPos - 500;
                MyActivity.ShowFragment(new DetailedTimecardFragment(pos, SelectedEmployeeId, employeeName));
            }
            // Returns true for every item, whether or not it was the time card item.
            return true;
        }

    }//end class TimeCardContainerFragment




    /// <summary>
    /// Shows the totals, pay period and status of one time card; the page is chosen by the position
    /// set through MoveTo.
    /// </summary>
    public class TimeCardFragment : BaseFragment
    {

        TextView lblTimePeriod;
        TextView lblRegHours;
        TextView lblOvertime;
        TextView lblVacation;
        TextView lblSick;
        TextView lblHoliday;
        TextView lblOther;
        TextView lblTotHours;
        TextView lblGrossPay;
        TextView lblStatus;
        /// <summary>
        /// Null until a load succeeds; fillView runs only after a non-null result.
        /// </summary>
        TimeCardTotals _timeCard;
        /// <summary>
        /// Set by MoveTo and sent, with EmployeeId, in the totals request.
        /// </summary>
        int position;
        public string EmployeeId { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.fragment_timecard, null);
            lblTimePeriod = view.FindViewById<TextView>(Resource.Id.lblTimePeriod);
            lblRegHours = view.FindViewById<TextView>(Resource.Id.lblRegHoursValue);
            lblOvertime = view.FindViewById<TextView>(Resource.Id.lblOvertimeValue);
            lblVacation = view.FindViewById<TextView>(Resource.Id.lblVacationValue);
            lblSick = view.FindViewById<TextView>(Resource.Id.lblSickValue);
            lblHoliday = view.FindViewById<TextView>(Resource.Id.lblHolidayValue);
            lblOther = view.FindViewById<TextView>(Resource.Id.lblOtherValue);
            lblTotHours = view.FindViewById<TextView>(Resource.Id.lblTotHoursValue);
            lblGrossPay = view.FindViewById<TextView>(Resource.Id.lblGrossPayValue);
            lblStatus = view.FindViewById<TextView>(Resource.Id.lblStatus);

            SetHasOptionsMenu(true);
            InitRefresh(view, Resource.Id.refresher);
            // Not awaited, so the view is returned at once and the labels are filled when the load
            // finishes.
            Refresh();

            return view;

        }

        /// <summary>
        /// After loading, Utilities.ErrorOcurred is passed to ShowMessageByErrorType unless it is
        /// OfflineMode.
        /// </summary>
        private async Task getTimeCard()
        {
            _timeCard = await MelroRia.Client.GetTimeCarTotalsdAsync(position, EmployeeId);
            if (Utilities.ErrorOcurred != ErrorTypes.OfflineMode)
            {
                (Activity as BaseActivity).ShowMessageByErrorType(Utilities.ErrorOcurred);
            }
        }

        /// <summary>
        /// Writes every label from _timeCard; an empty total shows as "00:00".
        /// </summary>
        void fillView()
        {
            Color colorIsLink = Color.Rgb(128, 128, 128);
            // Alpha 90 of 255, so the dimmed gray is about 35% opaque.
            Color colorIsNotLink = Color.Argb(90, 128, 128, 128);

            // A Desviation of 0 or more shows "current pay period" and -1 shows "last pay period";
            // anything lower shows the explicit start and end dates.
            if (_timeCard.Desviation >= 0)
            {
                lblTimePeriod.Text = GetString(Resource.String.tc_current_pay_period);
            }
            else if (_timeCard.Desviation == -1)
            {
                lblTimePeriod.Text = GetString(Resource.String.tc_last_pay_period);
            }
            else
            {
                // Milliseconds are counted from midnight UTC on 1 January 1970; for example,
                // 86,400,000 gives 2 January 1970. The result is printed with no conversion to
                // local time.
                lblTimePeriod.Text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(_timeCard.StartDateMls1970).ToShortDateString()
                + " - "
                + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(_timeCard.EndDateMls1970).ToShortDateString();
            }

            lblTimePeriod.SetTextColor(colorIsLink);

            lblRegHours.Text = string.IsNullOrEmpty(_timeCard.TotalRegular) ? "00:00" : _timeCard.TotalRegular.Trim();
            // A value that is empty or "00:00" is shown dimmed. Other values are shown
            // full gray.
            lblRegHours.SetTextColor(string.IsNullOrEmpty(_timeCard.TotalRegular) || _timeCard.TotalRegular.Trim() == "00:00" ? colorIsNotLink : colorIsLink);

            lblOvertime.Text = string.IsNullOrEmpty(_timeCard.TotalOT) ? "00:00" : _timeCard.TotalOT.Trim();
            lblOvertime.SetTextColor(string.IsNullOrEmpty(_timeCard.TotalOT) || _timeCard.TotalOT.Trim() == "00:00" ? colorIsNotLink : colorIsLink);

            lblVacation.Text = string.IsNullOrEmpty(_timeCard.TotalVacation) ? "00:00" : _timeCard.TotalVacation;
            lblVacation.SetTextColor(string.IsNullOrEmpty(_timeCard.TotalVacation) || _timeCard.TotalVacation.Trim() == "00:00" ? colorIsNotLink : colorIsLink);

            lblSick.Text = string.IsNullOrEmpty(_timeCard.TotalSick) ? "00:00" : _timeCard.TotalSick.Trim();
            lblSick.SetTextColor
                (string.IsNullOrEmpty(_timeCard.TotalSick) || _timeCard.TotalSick.Trim() == "00:00" ? colorIsNotLink : colorIsLink);


            lblHoliday.Text = string.IsNullOrEmpty(_timeCard.TotalHoliday) ? "00:00" : _timeCard.TotalHoliday.Trim();
            lblHoliday.SetTextColor
                (string.IsNullOrEmpty(_timeCard.TotalHoliday) || _timeCard.TotalHoliday.Trim() == "00:00" ? colorIsNotLink : colorIsLink);

            lblOther.Text = string.IsNullOrEmpty(_timeCard.TotalOther) ? "00:00" : _timeCard.TotalOther.Trim();
            lblOther.SetTextColor(string.IsNullOrEmpty(_timeCard.TotalOther) || _timeCard.TotalOther.Trim() == "00:00" ? colorIsNotLink : colorIsLink);

            // Total hours and gross pay keep the default color, and gross pay defaults to "00.00"
            // instead of a time.
            lblTotHours.Text = string.IsNullOrEmpty(_timeCard.TotalHours) ? "00:00" : _timeCard.TotalHours.Trim();

            lblGrossPay.Text = string.IsNullOrEmpty(_timeCard.TotalAmount) ? "00.00" : _timeCard.TotalAmount.Trim();
            lblStatus.Text = GetTimecardStatus(_timeCard.Status);
        }

        /// <summary>
        /// Maps a status code to display text: -1 gives an empty string, and 6 or any unlisted code
        /// gives "---".
        /// </summary>
        string GetTimecardStatus(int status)
        {
            string teStatus = "---";
            //0-Working ,1-NotSubmitted,2 Submitted, 3-Approved, 4-Denied, 5-Rejected Because has Absence Request Pending, 6 - Imported
            switch (status)
            {
                case -1:
                    teStatus = "";
                    break;
                case 0:
                    teStatus = GetString(Resource.String.status_working);
                    break;
                case 1:
                    teStatus = GetString(Resource.String.status_not_submitted);
                    break;
                case 2:
                    teStatus = GetString(Resource.String.status_submitted);
                    break;
                case 3:
                    teStatus = GetString(Resource.String.status_approved);
                    break;
                case 4:
                    teStatus = GetString(Resource.String.status_denied);
                    break;
                case 5:
                    teStatus = GetString(Resource.String.status_rejected);
                    break;
                case 6:
                    teStatus = "---";
                    break;
            }
            return teStatus;
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so a failed load leaves the previous values on
        /// screen.
        /// </summary>
        public async override Task Refresh()
        {
            try
            {
                await getTimeCard();
                if (_timeCard != null)
                {
                    fillView();
                }
            }
            catch (Exception e)
            {
                e.ECPrintException(Context, "Timecard Fragment Refresh");
            }
        }

        /// <summary>
        /// Only stores the position; it takes effect at the next Refresh, so it must be set before
        /// the view is created or be followed by a refresh.
        /// </summary>
        public void MoveTo(int position)
        {
            this.position = position;
        }

        /// <summary>
        /// Reloads on resume only when TimecardController.IsChagedStatusTimecard() returns true.
        /// </summary>
        public async override void OnResume()
        {
            base.OnResume();
            if (PelriTra.TimecardController.IsChagedStatusTimecard())
            {
                await Refresh();
            }
        }
    }//End TimeCard Fragment

}//END namespace DaltaRex.Fragments
