/*
 * Android fragments for viewing time sheet totals, plus an info-window adapter for map markers.
 * The employee list fragment loads employees page by page from MelroRia.Client into a ListView,
 * guarded by shared paging state (currentPage, isLoading, LastRowReached). Tapping an employee
 * opens the container fragment, whose ViewPager centres on index 500 as the current period, with
 * arrow buttons stepping one page at a time. Each TimeSheetFragment fetches totals for its stored
 * period offset and writes them into labels. The options menu turns the pager index back into an
 * offset for the details fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DaltaRex.Adapters;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Xamarin.Mobile;
using Android.Net;
using Selmevik.WebClient;
using Android.Graphics;
using PelriTra;
using System.Threading.Tasks;
using Android.Locations;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace DaltaRex.Fragments
{
    /// <summary>
    /// Builds the contents of a map marker's info window from the marker's title and snippet.
    /// </summary>
    class MyCustomMarkerPopupAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
    {
        Activity _activity;
        public MyCustomMarkerPopupAdapter(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Returning null here makes the Google Maps library keep its default window frame and call
        /// GetInfoContents for the inner view.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            // A new layout is built on every call: a bold, black, centred title above a grey,
            // centred snippet.
            var info_window = new LinearLayout(_activity)
            {
                Orientation = Orientation.Vertical
            };

            var title = new TextView(_activity);
            title.SetTextColor(Android.Graphics.Color.Black);
            title.Gravity = GravityFlags.Center;
            title.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            title.Text = marker.Title;

            var txt_info = new TextView(_activity);
            txt_info.SetTextColor(Android.Graphics.Color.Gray);
            txt_info.Gravity = GravityFlags.Center;
            txt_info.Text = marker.Snippet;

            info_window.AddView(title);
            info_window.AddView(txt_info);

            return info_window;
        }
    }

    public class LogOffFragment : BaseFragment
    {

    }

    public class EWFMFragment : BaseFragment
    {
      
    }
              

    public class TimeSheetUserListFragment : BaseFragment, IPagedListViewContainer
    {
        private View _view;
        private ListView lvEmployees;
        
        /// <summary>
        /// Becomes true once a fetched page comes back null or shorter than pageSize; AddNewPage
        /// then stops requesting more pages.
        /// </summary>
        public bool LastRowReached { get; protected set; }
        /// <summary>
        /// Stops AddNewPage from starting a second fetch while one is still running.
        /// </summary>
        public bool isLoading { get; set; }

        
        /// <summary>
        /// Holds every page loaded so far, in order. Click positions index straight into it because
        /// the adapter is built from this same list.
        /// </summary>
        private List<Employee> _employees;        

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = inflater.Inflate(Resource.Layout.List, null);

            lvEmployees = _view.FindViewById<ListView>(Resource.Id.lvMain);

            SetHasOptionsMenu(true);

            InitRefresh(_view, Resource.Id.swlMain);

            // The fragment passes itself as the paged container, exposing LastRowReached,
            // isLoading and AddNewPage to the scroll listener.
            lvEmployees.SetOnScrollListener(new OnScrollListener(this));

            lvEmployees.ItemClick += lvEmployees_ItemClick;

            UseSearchMenu = true;

            return _view;
        }

        void lvEmployees_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A negative position has no matching employee, so the click is ignored.
            if (e.Position < 0) return;

            ECExceptionManager.ECSetBackgroundColorClick(e);  

            var selectedEmployee = _employees[e.Position];
            var frag = new TimeSheetContainerFragment()
            {
                SelectedEmployeeId = selectedEmployee.EmployeeID,
                employeeName= selectedEmployee.FullName
            };
            MyActivity.ShowFragment(frag);
        }

        public async override void OnResume()
        {
            base.OnResume();

            MyActivity.SupportActionBar.SetTitle(Resource.String.select_employee);            

            // Every resume reloads the list from page 1, so returning from a time sheet shows
            // fresh data.
            await this.Refresh();
        }

        public async override Task Refresh()
        {
            // Resets paging and clears the list before loading the first page. Without this,
            // AddNewPage would skip the fetch once LastRowReached was set.
            currentPage = 1;
            LastRowReached = false;

            _employees = new List<Employee>();
            
            await AddNewPage();
        }

        private async Task<bool> getUsers()
        {
            try
            {
                if (_employees == null)
                    _employees = new List<Employee>();

                // The search text and current page number go to the server, with pageSize as the
                // page length.
                var result = await MelroRia.Client.GetTimeSheetEmployeesAsync(null, searchQuery, currentPage, pageSize);

                // The page counter advances right after a successful call, so the next AddNewPage
                // asks for the following page. A call that throws leaves it unchanged.
                currentPage++;
                // Example: with a pageSize of 20, pages of 20 and then 7 rows give 27 employees,
                // and the 7-row page sets LastRowReached.
                LastRowReached = (result == null || result.Count < pageSize);

                if (result != null && result.Count > 0)
                    _employees.AddRange(result);

                return true;
            }
            catch (Exception ex)
            {
                // Returning false tells AddNewPage not to rebuild the adapter.
                ex.ECPrintException(Context);
                return false;
            }
        }

        public async Task AddNewPage()
        {
            // Either guard ends the call without a fetch, for example a scroll event arriving
            // during a load or after the last page.
            if (!isLoading && !LastRowReached)
            {
                ShowLoading(true);
                try
                {
                    isLoading = true;

                    if (await this.getUsers())
                    {                        
                        // The adapter swap touches views, so it runs on the UI thread.
                        this.MyActivity.RunOnUiThread(() =>
                        {
                            // The first visible row and its pixel offset are saved before the
                            // adapter is replaced. Setting a new adapter would otherwise scroll
                            // the list back to the top.
                            int currentPosition = lvEmployees.FirstVisiblePosition;
                            View v = lvEmployees.GetChildAt(0);
                            // The offset is measured from inside the top padding. An empty list
                            // has no child, so the offset is 0.
                            int top = (v == null) ? 0 : v.Top - lvEmployees.PaddingTop;
                            lvEmployees.Adapter = new EmployeeSimpleListAdapter(base.Activity, _employees);
                            // Position 0 needs no restore because a new adapter already starts
                            // there.
                            if (currentPosition > 0)
                            {
                                lvEmployees.SetSelectionFromTop(currentPosition, top);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    ex.ECPrintException(Context);
                }
                finally
                {
                    // Runs even when loading fails, so paging is never left locked and the spinner
                    // is always hidden.
                    isLoading = false;
                    ShowLoading(false);
                }
            }
        }
    }

    public class TimeSheetFragment : BaseFragment
    {
        public string EmployeeId { get; set; }

        private TextView lblTimePeriod;
        private TextView lblRegHours;
        private TextView lblOvertime;
        private TextView lblVacation;
        private TextView lblSick;
        private TextView lblHoliday;
        private TextView lblOther;
        private TextView lblTotHours;
        private TextView lblGrossPay;
        private TextView lblStatus;

        /// <summary>
        /// The last totals fetched; fillView reads it only after Refresh has checked that it isn't
        /// null.
        /// </summary>
        private TimeCardTotals _timeCard;

        /// <summary>
        /// Period offset sent to the server as Desviation. fillView treats 0 as the current period
        /// and -1 as the previous one. Set only through MoveTo.
        /// </summary>
        private int position;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.TimeSheetDetail, null);

            lblTimePeriod = view.FindViewById<TextView>(Resource.Id.lblTimePeriod);
            lblRegHours = view.FindViewById<TextView>(Resource.Id.lblRegHours);
            lblOvertime = view.FindViewById<TextView>(Resource.Id.lblOvertime);
            lblVacation = view.FindViewById<TextView>(Resource.Id.lblVacation);
            lblSick = view.FindViewById<TextView>(Resource.Id.lblSick);
            lblHoliday = view.FindViewById<TextView>(Resource.Id.lblHoliday);
            lblOther = view.FindViewById<TextView>(Resource.Id.lblOther);
            lblTotHours = view.FindViewById<TextView>(Resource.Id.lblTotHours);
            lblGrossPay = view.FindViewById<TextView>(Resource.Id.lblGrossPay);
            lblStatus = view.FindViewById<TextView>(Resource.Id.lblStatus);

            SetHasOptionsMenu(true);

            InitRefresh(view, Resource.Id.swlMain);

            // Refresh is started without being awaited, so the labels are filled after the view
            // has been returned.
            this.Refresh();

            return view;
        }

        private async Task getTimeCard()
        {
            // The request asks for employee-only data unless the activity is in admin view.
            _timeCard = await MelroRia.Client.GetTimeSheetTotalsdAsync(new TimeSheetTotalFilter()
            {
                Desviation = this.position,
                EmployeeId = this.EmployeeId,
                IsEmployee= !this.MyActivity.IsAdminView
            });
            // Server errors come back through the Utilities.ErrorOcurred flag rather than as an
            // exception, and are shown as a message.
            if (Utilities.ErrorOcurred != ErrorTypes.None)
            {
                (this.Activity as BaseActivity).ShowMessageByErrorType(Utilities.ErrorOcurred);
            }
        }

        private void fillView()
        {
            var greyColor = Android.Graphics.Color.Rgb(128, 128, 128);
            var lightGreyColor = Android.Graphics.Color.Argb(90, 128, 128, 128);

            // The period label reads "current" for offset 0 and "last" for -1. Any other offset
            // shows start and end dates built from milliseconds since 1970 UTC; for example,
            // 86400000 becomes 2 January 1970 in the device's short date format.
            if (_timeCard.Desviation == 0)
                lblTimePeriod.Text = GetString(Resource.String.current_timesheet);
            else if (_timeCard.Desviation == -1)
                lblTimePeriod.Text = GetString(Resource.String.last_timesheet);
            else
                lblTimePeriod.Text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(_timeCard.StartDateMls1970).ToShortDateString() + " - " +
                                    new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(_timeCard.EndDateMls1970).ToShortDateString();

            lblTimePeriod.SetTextColor(greyColor);
            // Leading spaces are trimmed, and a missing value shows as "00:00".
            lblRegHours.Text = (String.IsNullOrEmpty(_timeCard.TotalRegular) ? "00:00" : _timeCard.TotalRegular.TrimStart(' '));
            // A value of "00:00", or a missing one, is drawn in translucent grey so non-zero
            // totals stand out.
            lblRegHours.SetTextColor(String.IsNullOrEmpty(_timeCard.TotalRegular) || _timeCard.TotalRegular.TrimStart(' ') == "00:00" ? lightGreyColor : greyColor);

            lblOvertime.Text = (String.IsNullOrEmpty(_timeCard.TotalOT) ? "00:00" : _timeCard.TotalOT.TrimStart(' '));
            lblOvertime.SetTextColor(String.IsNullOrEmpty(_timeCard.TotalOT) || _timeCard.TotalOT.TrimStart(' ') == "00:00" ? lightGreyColor : greyColor);

            lblVacation.Text = String.IsNullOrEmpty(_timeCard.TotalVacation) ? "00:00" : _timeCard.TotalVacation.TrimStart(' ');
            lblVacation.SetTextColor(String.IsNullOrEmpty(_timeCard.TotalVacation) || _timeCard.TotalVacation.TrimStart(' ') == "00:00" ? lightGreyColor : greyColor);

            lblSick.Text = String.IsNullOrEmpty(_timeCard.TotalSick) ? "00:00" : _timeCard.TotalSick.TrimStart(' ');
            lblSick.SetTextColor(String.IsNullOrEmpty(_timeCard.TotalSick) || _timeCard.TotalSick.TrimStart(' ') == "00:00" ? lightGreyColor : greyColor);

            lblHoliday.Text = String.IsNullOrEmpty(_timeCard.TotalHoliday) ? "00:00" : _timeCard.TotalHoliday.TrimStart(' ');
            lblHoliday.SetTextColor(String.IsNullOrEmpty(_timeCard.TotalHoliday) || _timeCard.TotalHoliday.TrimStart(' ') == "00:00" ? lightGreyColor : greyColor);

            lblOther.Text = String.IsNullOrEmpty(_timeCard.TotalOther) ? "00:00" : _timeCard.TotalOther.TrimStart(' ');
            lblOther.SetTextColor(String.IsNullOrEmpty(_timeCard.TotalOther) || _timeCard.TotalOther.TrimStart(' ') == "00:00" ? lightGreyColor : greyColor);

            // Total hours and gross pay keep their layout colour. A missing gross pay shows
            // "00.00".
            lblTotHours.Text = String.IsNullOrEmpty(_timeCard.TotalHours) ? "00:00" : _timeCard.TotalHours.TrimStart(' ');

            lblGrossPay.Text = String.IsNullOrEmpty(_timeCard.TotalAmount) ? "00.00" : _timeCard.TotalAmount.TrimStart(' ');

            lblStatus.Text = GetTimecardStatus(_timeCard.Status);
        }

        /// <summary>
        /// Turns a status code into display text: -1 gives an empty string, and codes 0 and 2 to 5
        /// give localized strings. Both 6 and any unlisted code, such as 1, give "---".
        /// </summary>
        private String GetTimecardStatus(int status)
        {
            string statusString = "---";
            switch (status)
            {
                case -1:
                    statusString = "";
                    break;
                case 0:
                    statusString = GetString(Resource.String.pending);
                    break;
                case 2:
                    statusString = GetString(Resource.String.progress);
                    break;
                case 3:
                    statusString = GetString(Resource.String.approved);
                    break;
                case 4:
                    statusString = GetString(Resource.String.rejected);
                    break;
                case 5:
                    statusString = GetString(Resource.String.ts_partial_approved);
                    break;
                case 6:
                    statusString = "---";
                    break;
            }

            return statusString;
        }

        public override async Task Refresh()
        {
            try
            {
                await getTimeCard();
                // If the fetch returned null, the labels keep their previous text.
                if (_timeCard != null)
                    fillView();
            }
            catch (Exception ex)
            {
                ex.ECPrintException(Context, "Timecard Fragment Refresh");
            }
        }

        /// <summary>
        /// Only stores the offset. The fetch happens on the next Refresh, which OnCreateView
        /// starts, so the offset must be set before the view is created.
        /// </summary>
        public void MoveTo(int position)
        {
            this.position = position;
        }

        public async override void OnResume()
        {
            base.OnResume();
            // A resume reloads totals only when TimecardController reports a changed timecard
            // status.
            if (TimecardController.IsChagedStatusTimecard())
                await this.Refresh();
        }
    }

    public class TimeSheetContainerFragment : BaseFragment
    {

        private ViewPager viewPager;
        private TimeSheetPagerAdapter adapter;
        /// <summary>
        /// ViewPager index of the shown period. Index 500 is the current period and lower indices
        /// are earlier ones; 0 means none has been picked yet.
        /// </summary>
        public int currentPos { get; set; }
        private View view;

        private Button btnPrev, btnNext;
        private View viewLeft, viewRigth;
        public String employeeName { get; set; }
        public String SelectedEmployeeId { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A selected employee means an admin came from the employee list, so back navigation
            // returns there and the title shows that employee's name.
            if (!String.IsNullOrEmpty(this.SelectedEmployeeId))
            {
                AddFragmentToGoBack(typeof(TimeSheetUserListFragment));
                MyActivity.SupportActionBar.Title = employeeName;
            }

            view = inflater.Inflate(Resource.Layout.Schedules, null);

            viewPager = view.FindViewById<ViewPager>(Resource.Id.pager);
            btnPrev = view.FindViewById<Button>(Resource.Id.btnPrev);
            btnNext = view.FindViewById<Button>(Resource.Id.btnNext);
            viewLeft = view.FindViewById(Resource.Id.viewLeft);
            viewRigth = view.FindViewById(Resource.Id.viewRigth);

            viewPager.SetPageTransformer(true, new ZoomOutPageTransformer());

            // Keeps currentPos in step with swipes as well as button taps. When post entries are
            // not allowed, reaching 500 disables Next, so no future period can be opened; at 499
            // Next stays enabled.
            viewPager.PageSelected += (object sender, ViewPager.PageSelectedEventArgs ea) =>
            {
                this.currentPos = ea.Position;
                if (!Globals.LoggedInUserData.TimeSheetAllowPostEntries)
                {
                    if (this.currentPos == 500)
                    {
                        DisableNext();
                    }
                    else
                    {
                        EnableNext();
                    }
                }
            };

            Init(false);

            SetHasOptionsMenu(true);

            btnPrev.Visibility = ViewStates.Visible;
            btnPrev.Click += new EventHandler(btnPrev_Click);
            // The side strips act as larger tap targets for the same handlers as the arrow
            // buttons.
            viewLeft.Click += new EventHandler(btnPrev_Click);

            btnNext.Visibility = ViewStates.Visible;
            btnNext.Click += new EventHandler(btnNext_Click);
            viewRigth.Click += new EventHandler(btnNext_Click);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Without a selected employee, the user is viewing their own totals, so the title
            // combines two localized strings.
            string TitleName = string.IsNullOrEmpty(SelectedEmployeeId) ? GetString(Resource.String.ts_totals_for) + " " + MyActivity.GetString(Resource.String.you) : this.employeeName;
            MyActivity.SupportActionBar.Title = TitleName;
        }

        private void DisableNext()
        {
            btnNext.SetBackgroundResource(Resource.Drawable.right_arrow_disable);
            btnNext.Enabled = false;
            // The side strip is disabled along with the button, since it shares the same click
            // handler.
            viewRigth.Enabled = false;
        }

        private void EnableNext()
        {
            btnNext.SetBackgroundResource(Resource.Drawable.right_arrow);
            btnNext.Enabled = true;
            viewRigth.Enabled = true;
        }

        void btnNext_Click(object sender, EventArgs e)
        {
            // The pager's PageSelected handler then runs and updates the Next button state for the
            // new index.
            this.currentPos++;
            viewPager.SetCurrentItem(currentPos, true);
        }

        void btnPrev_Click(object sender, EventArgs e)
        {
            this.currentPos--;
            viewPager.SetCurrentItem(currentPos, true);
        }

        private void Init(bool animated)
        {
            // The pager's pages are nested in this fragment, so the adapter uses the child
            // fragment manager.
            adapter = new TimeSheetPagerAdapter(ChildFragmentManager) { EmployeeId = this.SelectedEmployeeId };
            viewPager.Adapter = adapter;
            // A first creation opens at index 500. A recreated view reopens at the last selected
            // index.
            int newPos = currentPos == 0 ? 500 : currentPos;
            viewPager.SetCurrentItem(newPos, animated);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clears menu items added by other fragments before this fragment's menu is inflated.
            menu.Clear();
            inflater.Inflate(Resource.Menu.TimeSheetDetailMenu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.mnuTimesheetDetail)
            {
                // Turns the pager index back into a period offset: index 498 gives -2, two periods
                // before the current one.
                int currentPos = this.currentPos - 500;
                var frag = new TimeSheetDetailsFragment()
                {
                    _currentPos = currentPos,
                    _employeeID = this.SelectedEmployeeId,
                    _employeeName = this.employeeName,
                    WasTimeSheetTotal = true
                };
                MyActivity.ShowFragment(frag);
            }
            // Returns true for every item, so no menu selection is passed on to other handlers.
            return true;
        }

    }
}
