/*
 * Lists employees page by page, with a search query and pull-to-refresh, and opens the geo punch
 * map of a tapped employee. Refresh resets paging and calls AddNewPage. AddNewPage is guarded by
 * isLoading and LastRowReached; it loads one page through getUsers into the shared _employees
 * list, then rebuilds the list adapter on the UI thread while keeping the scroll position. The
 * scroll listener is given this fragment as its IPagedListViewContainer.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using PelriTra;
using DaltaRex.Adapters;
using System.Threading.Tasks;

namespace DaltaRex.Fragments
{
    public class GeoPuncUsersFragment : BaseFragment, IPagedListViewContainer
    {
        View _view;
        ListView lvEmployees;

        /// <summary>
        /// Set once a page comes back null or shorter than pageSize. While it is true, AddNewPage
        /// does nothing until Refresh clears it.
        /// </summary>
        public bool LastRowReached { get; protected set; }

        /// <summary>
        /// True while a page is loading; any AddNewPage call made during that time returns without
        /// loading.
        /// </summary>
        public bool isLoading { get; set; }

        List<Employee> _employees;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _view = inflater.Inflate(Resource.Layout.fragment_geo_punc_users, null);

            lvEmployees = _view.FindViewById<ListView>(Resource.Id.lvEmployees);
            SetHasOptionsMenu(true);

            this.InitRefresh(_view, Resource.Id.GeoPunchSwipeRefresher);

            lvEmployees.SetOnScrollListener(new OnScrollListener(this));
            lvEmployees.ItemClick += lvEmployees_ItemClick;
            UseSearchMenu = true;

            return _view;
        }

        void lvEmployees_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.Position < 0) return;

            ECExceptionManager.ECSetBackgroundColorClick(e);
            // The position indexes the adapter's rows, as a refresh replaces _employees before its
            // page has loaded.
            string employeeID = ((EmployeeSimpleListAdapter)lvEmployees.Adapter)[e.Position].EmployeeID;
            // The details fragment reads _employeeID when it fetches, so the ID has to be set
            // here, before the fragment is shown.
            MyActivity.ShowFragment(new GeoPuncDetailsFragment() { _employeeID = employeeID });
        }

        public override async void OnResume()
        {
            base.OnResume();
            this.MyActivity.SupportActionBar.SetTitle(Resource.String.employeesGoepuncTitle);
            // Every resume reloads the list from the first page.
            await Refresh();
        }

        public override async Task Refresh()
        {
            // A refresh restarts paging from page 1 with an empty list, and clears LastRowReached
            // so that AddNewPage will run; if a load is still running, that load fetches page 1.
            currentPage = 1;
            LastRowReached = false;
            _employees = new List<Employee>();
            await AddNewPage();
        }

        private async Task<bool> getUsers()
        {
            try
            {
                if (_employees == null) _employees = new List<Employee>();

                // The list that was in use before the await, kept so a refresh that replaced
                // _employees in the meantime can be detected.
                var employees = _employees;
                var lst = await Selmevik.WebClient.MelroRia.Client.GetEmployeesAsync(null, searchQuery, currentPage, pageSize);
                // A refresh during the await started a new list; this page belongs to the old one.
                if (employees != _employees) return await getUsers();

                // The page counter advances even on an empty page. With pageSize 20, a page of 12
                // marks the last row, while a page of exactly 20 leads to one more request.
                currentPage++;
                LastRowReached = (lst == null || lst.Count < pageSize);
                if (lst != null && 0 < lst.Count)
                {
                    _employees.AddRange(lst);
                }
                return true;
            }
            catch (Exception ex)
            {
                ECExceptionManager.ECPrintException(ex, Context);
                // A failure leaves currentPage unchanged, so the same page is requested next time.
                return false;
            }
        }

        public async Task AddNewPage()
        {
            if (!this.isLoading && !this.LastRowReached)
            {
                ShowLoading(true);
                try
                {
                    this.isLoading = true;

                    if (await getUsers())
                    {
                        this.MyActivity.RunOnUiThread(() =>
                            {
                                // The first visible row and its pixel offset below the top padding
                                // are saved. The adapter is then replaced with one over the whole
                                // list, and the position is restored. At row 0, the new adapter's
                                // default top position is kept.
                                var index = lvEmployees.FirstVisiblePosition;
                                var v = lvEmployees.GetChildAt(0);
                                var top = (v == null) ? 0 : v.Top - lvEmployees.PaddingTop;
                                lvEmployees.Adapter = new EmployeeSimpleListAdapter(this.Activity, _employees);
                                if (index > 0)
                                {
                                    lvEmployees.SetSelectionFromTop(index, top);
                                }
                            });
                    }
                }
                catch (Exception ex)
                {
                    ECExceptionManager.ECPrintException(ex, Context);
                }
                finally
                {
                    // Cleared in finally so that a failed load does not block later pages.
                    this.isLoading = false;
                    ShowLoading(false);
                }
            }
        }
    }
}
