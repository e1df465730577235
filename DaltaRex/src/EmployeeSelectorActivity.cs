/*
 * Lets the user pick employees from a paged list that can be filtered and searched, and returns
 * their IDs to the caller. OnCreate reads optional project and job code presets from the intent
 * and fetches the department, job and position filter groups. It then wires row clicks and the
 * select-all box to the shared selectedEmployees list and loads the first page. GetEmployees
 * appends the next page to employees using the current filters, search text, page number and size,
 * and sets LastRowReached. InitLoadListView, Refresh, AddNewPage and RefreshListView each reset or
 * extend that state, while isLoading keeps page fetches from overlapping. The done action returns
 * the selected IDs with Result.Ok.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using System.Linq;
using Android.Views;
using Android.Widget;
using PelriTra;
using DaltaRex.Adapters;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using System.Threading.Tasks;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Android.Support.V7.App;
using Android.Content.PM;
using Android.Runtime;
using Exception = System.Exception;
using SearchView = Android.Support.V7.Widget.SearchView;
using AlertDialog = Android.App.AlertDialog;
using Filter = PelriTra.Filter;

namespace DaltaRex
{
	/// <summary>
	/// Because orientation changes are declared as handled, rotating the device does not recreate
	/// the activity, so loaded pages and selections are kept.
	/// </summary>
	[Activity(Label = "@string/SelectEmployee", ConfigurationChanges = ConfigChanges.Orientation, Icon = "@drawable/ic_icon")]
	public class EmployeeSelectorActivity : BaseActivity, IListViewContainerActivity, IPagedListViewContainer
	{
		private CheckedTextView chtvSelectAll;
		private List<Employee> employees;
		/// <summary>
		/// Every new adapter is given this list object. Code that replaces the list instead of
		/// changing it must also give the new list to the adapter, as the select-all handler does.
		/// </summary>
		private List<Employee> selectedEmployees = new List<Employee>();
		private EmployeeListAdapter adapter;
		public ListView ListView { get; private set; }
		/// <summary>
		/// These stay null until the filter request returns a non-null result. OnCreateOptionsMenu
		/// hides the filter items for groups that are null or empty.
		/// </summary>
		private FilterGroup departmentsFilter, jobCodesFilter, positionFilter;
		private string jobCodeSelected;
		private bool jobCodePreset;
		private string projectSelected;
		private bool projectCodePreset;
		protected SearchView _searchView;

		/// <summary>
		/// Pages are numbered from 1. The number goes up after each completed fetch and is reset to
		/// 1 by InitLoadListView and Refresh.
		/// </summary>
		private int currentPage = 1;

		public bool isLoading{ get; set;}
		public View footerView { get; private set;}
		/// <summary>
		/// Set to true once a fetch returns null or fewer than PageSize rows. After that,
		/// RefreshListView and AddNewPage fetch nothing more.
		/// </summary>
		public bool LastRowReached { get; set;}
        public bool lastRowReached { get; }

		/// <summary>
		/// This is the number of rows asked for per request, and also the limit below which a page
		/// counts as the last one.
		/// </summary>
		private int pageSize = 20;
		public int PageSize {
			get {
				return pageSize;
			}
			set {
				pageSize = value;
				}
		}
		/// <summary>
		/// This text is sent with every page request. An empty value asks for no text search.
		/// </summary>
		private string searchQuery=string.Empty;

        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                // Create your application here
                SetContentView(Resource.Layout.SelectEmployeeLayout);

                projectSelected = Intent.GetStringExtra("selected_project");
                jobCodeSelected = Intent.GetStringExtra("selected_jobcode");

                // A preset only counts when the intent extra is non-empty, and it replaces the job
                // filter group in every GetEmployees call.
                jobCodePreset = !string.IsNullOrEmpty(jobCodeSelected);
                projectCodePreset = !string.IsNullOrEmpty(projectSelected);

                ListView = FindViewById<ListView>(Resource.Id.lv_employees);
                chtvSelectAll = FindViewById<CheckedTextView>(Resource.Id.ctv_toggle_all);
                pnlLoading = FindViewById<View>(Resource.Id.pnl_loading);
                chtvSelectAll.Text = GetString(Resource.String.SelectAll);

                MainToobar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                // The up arrow arrives in OnOptionsItemSelected as Android.Resource.Id.Home, which
                // calls OnBackPressed.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                // The rest of the setup waits for this request, including the handlers below and
                // the first page load.
                var filterReceiver = await Selmevik.WebClient.MelroRia.Client.GetAllEmployeeFiltersAsync(true, true, true);
                if (filterReceiver != null)
                {
                    departmentsFilter = new FilterGroup("Departments", filterReceiver.departments);
                    jobCodesFilter = new FilterGroup("Jobs", filterReceiver.jobs);
                    positionFilter = new FilterGroup("Positions", filterReceiver.positions);
                    // Rebuilds the menu so the filter items show the groups that just arrived.
                    SupportInvalidateOptionsMenu();
                }

                footerView = LayoutInflater.Inflate(Resource.Layout.paging_progress, null);

                ListView.ChoiceMode = ChoiceMode.Multiple;
                ListView.SetOnScrollListener(new OnScrollListener(this));

                ListView.ItemClick += (object sender, AdapterView.ItemClickEventArgs itemclickEvenArgs) =>
                    {
                        // The clicked row index is used as the index into the shown adapter's rows, as
                        // a refresh replaces employees before its page has loaded.
                        Employee employee = adapter.items[itemclickEvenArgs.Position];
                        if (selectedEmployees.Contains(employee))
                        {
                            selectedEmployees.Remove(employee);
                        }
                        else
                        {
                            selectedEmployees.Add(employee);
                        }
                        // The adapter holds this same list object, so redrawing is enough to show
                        // the new checked state.
                        adapter.NotifyDataSetChanged();
                    };

                // This call is not awaited, so the select-all handler below is attached while the
                // first page is still loading.
                InitLoadListView();

                chtvSelectAll.Click += async delegate(object o, EventArgs e)
                {
                    // A CheckedTextView does not toggle itself when clicked, so the state is
                    // flipped here by hand.
                    chtvSelectAll.Checked = !chtvSelectAll.Checked;
                    if (chtvSelectAll.Checked)
                    {
                        try
                        {
                            // This request passes no search text, page or size, so select-all
                            // takes every employee matching the filter groups, including rows not
                            // yet shown.
                            selectedEmployees = await Selmevik.WebClient.MelroRia.Client.GetEmployeesAddTimeAsync(new List<FilterGroup> { departmentsFilter, jobCodesFilter, positionFilter });
                        }
                        catch (Exception ex)
                        {
                            // A failed call leaves the selection as it was and the box unchecked.
                            chtvSelectAll.Checked = false;
                            ex.ECPrintException(this);
                        }
                    }
                    else
                    {
                        selectedEmployees = new List<Employee>();
                    }

                    // Before the first page has loaded there is no adapter yet; it is then made
                    // with these selections.
                    if (this.adapter != null)
                    {
                        this.adapter.SelectedItems = selectedEmployees;
                        this.adapter.NotifyDataSetChanged();
                    }
                };
                    
            }
            catch (Exception ex)
            {
                ex.ECPrintException(this);
            }
        }

        /// <summary>
        /// Fetches the page numbered currentPage and appends it to employees. Returns true after a
        /// fetch, even an empty one, and false if an exception was thrown.
        /// </summary>
        async Task<bool> GetEmployees()
        {
            try
            {
                ShowLoading(true);
                if (employees == null)
                {
                    employees = new List<Employee>();
                }

                // With only a project preset, the job group holds one checked filter with code
                // "-1" and the project as its description. When both presets are given, the job
                // code block below replaces this one.
                if (projectCodePreset)
                {
                    jobCodesFilter = new FilterGroup("Jobs", new List<Filter> { new Filter { Code = "-1", Description = projectSelected } }, new[] { true });
                }

                if (jobCodePreset)
                {
                    jobCodesFilter = new FilterGroup("Jobs", new List<Filter> { new Filter { Code = jobCodeSelected, Description = projectSelected } }, new[] { true });
                }

                // Keeps the list this fetch belongs to. Refresh and InitLoadListView swap in a new
                // list instead of clearing this one.
                var list = employees;
                List<Employee> result = await Selmevik.WebClient.MelroRia.Client.GetEmployeesAddTimeAsync(new List<FilterGroup> { departmentsFilter, jobCodesFilter, positionFilter }, searchQuery, this.currentPage, this.pageSize);
                // A refresh during the await started a new list; this page belongs to the old one.
                if (list != employees)
                {
                    // Fetches again for the new list, whose currentPage was reset to 1. Meanwhile
                    // the page just received is dropped.
                    return await GetEmployees();
                }
                currentPage++;
                // Example with pageSize 20: a page of 20 rows keeps paging going, while 7 rows, 0
                // rows or null ends it. A full final page therefore costs one more request that
                // comes back empty.
                LastRowReached = result == null || ((result != null) && result.Count < this.pageSize);

                // The service reports errors through the shared Utilities.ErrorOcurred. Any rows
                // that came back are still appended.
                if(Utilities.ErrorOcurred != ErrorTypes.None)
                {
                    ShowMessageByErrorType (Utilities.ErrorOcurred);
                }

                if (result != null && 0 < result.Count)
                {
                    employees.AddRange(result);
                }

                return true;
            }
            catch(Exception ex)
            {
                ex.ECPrintException (this);
                return false;
            }
            finally
            {
                ShowLoading(false);
            }
        }

		/// <summary>
		/// Clears the selection, shows the paging footer and loads page 1 into a new adapter. It
		/// runs from OnCreate and each time a filter dialog closes, so changing a filter empties
		/// the selection.
		/// </summary>
		async void InitLoadListView()
		{
			selectedEmployees = new List<Employee>();
			ListView.AddFooterView (footerView);

			// A reload starts again from an empty first page; isLoading keeps the scroll listener,
			// which the footer's layout calls, from fetching the same page alongside it.
			employees = new List<Employee>();
			LastRowReached = false;
			currentPage = 1;
			isLoading = true;

			await GetEmployees ();
			isLoading = false;

			// The adapter is built even when GetEmployees failed, and then shows an empty list.
			adapter = new EmployeeListAdapter(this, employees, selectedEmployees);
			ListView.Adapter = adapter;
            ListView.RemoveFooterView(footerView);
		}

		/// <summary>
		/// Appends the next page to the current list and redraws. It removes the footer and clears
		/// isLoading even when nothing was fetched.
		/// </summary>
		public async void RefreshListView()
		{
			if(adapter != null)
			{
				if(!LastRowReached)
				{
					await GetEmployees ();

					adapter.NotifyDataSetChanged ();
				}
			}

			ListView.RemoveFooterView (footerView);

            this.isLoading = false;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			menu.Clear();
			MenuInflater.Inflate(Resource.Menu.menuEmployees, menu);
			// Every empty filter group, and a preset job code, hides its own submenu item.
			if (departmentsFilter == null && jobCodesFilter == null && positionFilter == null)
			{
				// The filter menu as a whole is removed only when all three groups are null.
				menu.RemoveItem(Resource.Id.action_filter);
			}
			if (departmentsFilter == null || departmentsFilter.Filters.Count == 0)
			{
				menu.RemoveItem(Resource.Id.menu_filter_department);
			}
			// A preset job code hides the job filter, because GetEmployees would overwrite any
			// choice made there.
			if (jobCodePreset || jobCodesFilter == null || jobCodesFilter.Filters.Count == 0)
			{
				menu.RemoveItem(Resource.Id.menu_filter_jobcode);
			}
			if (positionFilter == null || positionFilter.Filters.Count == 0)
			{
				menu.RemoveItem(Resource.Id.menu_filter_position);
			}

			var searchItem = menu.FindItem(Resource.Id.searchView);
			var searchView = MenuItemCompat.GetActionView(searchItem);

			// The action view comes back as a Java object, so it is cast before the C# SearchView
			// events can be used.
			_searchView = searchView.JavaCast<SearchView>();

			_searchView.QueryHint = GetText(Resource.String.Search);

			_searchView.QueryTextSubmit += async delegate(object s, SearchView.QueryTextSubmitEventArgs e)
			{
				this.searchQuery = e.Query;
				// A blank query is stored but triggers no reload.
				if (!string.IsNullOrEmpty (this.searchQuery.Trim ())) {
					await this.Refresh ();
				}
				e.Handled = true;
			};

			// When the search view goes away after a non-blank search, the text is cleared and the
			// unfiltered list is loaded again.
			_searchView.ViewDetachedFromWindow += async delegate(object sender, View.ViewDetachedFromWindowEventArgs e) {
				if (!string.IsNullOrEmpty (this.searchQuery.Trim ())) {
					this.searchQuery = string.Empty;
					await this.Refresh ();
				}
			};
			
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			FilterMultiChoiceListener filterListener;
			AlertDialog.Builder builder = new AlertDialog.Builder(this);
			bool isDialog = false;
			switch (item.ItemId)
			{
				case Resource.Id.action_done:
                    Intent intent = new Intent(this, typeof(MainActivity));
                    // The caller receives the employee IDs as a string array under
                    // "SelectedEmployees", in the order they were selected.
                    intent.PutExtra("SelectedEmployees", selectedEmployees.Select(e => e.EmployeeID).ToArray<string>());
					SetResult(Result.Ok, intent);
					
					Finish();
                    break;
				case Resource.Id.menu_filter_department:
					filterListener = new FilterMultiChoiceListener(departmentsFilter.Selecteds);
					builder = new AlertDialog.Builder(this);
					builder.SetTitle(departmentsFilter.Name);
					// The dialog's check boxes start from the group's Selecteds array, one entry
					// per filter in Filters.
					builder.SetMultiChoiceItems(departmentsFilter.Filters.Select(f => f.Description).ToArray(), departmentsFilter.Selecteds, filterListener);
					// OK only closes the dialog. The reload happens in the dismiss handler.
					builder.SetPositiveButton("OK", delegate(object o, DialogClickEventArgs e){});
					isDialog = true;
                    break;
				case Resource.Id.menu_filter_jobcode:
					filterListener = new FilterMultiChoiceListener(jobCodesFilter.Selecteds);
					builder = new AlertDialog.Builder(this);
					builder.SetTitle(jobCodesFilter.Name);
					builder.SetMultiChoiceItems(jobCodesFilter.Filters.Select(f => f.Description).ToArray(), jobCodesFilter.Selecteds, filterListener);
					builder.SetPositiveButton("OK", delegate(object o, DialogClickEventArgs e){});
					isDialog = true;
                    break;
				case Resource.Id.menu_filter_position:
					filterListener = new FilterMultiChoiceListener(positionFilter.Selecteds);
					builder = new AlertDialog.Builder(this);
					builder.SetTitle(positionFilter.Name);
					builder.SetMultiChoiceItems(positionFilter.Filters.Select(f => f.Description).ToArray(), positionFilter.Selecteds, filterListener);
					builder.SetPositiveButton("OK", delegate(object o, DialogClickEventArgs e){});
					isDialog = true;
                    break;
				case Android.Resource.Id.Home:
					OnBackPressed();
                    break;
				case Resource.Id.searchView:
                    break;
				default:
                    break;
			}

			if (isDialog)
			{
				var dialog = builder.Create();
				// Closing the dialog in any way, whether by OK, back or a touch outside, reloads
				// from page 1 through InitLoadListView.
				dialog.DismissEvent += delegate
				{
					InitLoadListView();
				};
				dialog.Show();
			}
			return true;
		}

		/// <summary>
		/// Unlike InitLoadListView, this keeps the selection. If a load is already running,
		/// AddNewPage does nothing, but that running GetEmployees sees the new list and fetches
		/// page 1 for it.
		/// </summary>
		public async Task Refresh ()
		{
			
			this.currentPage = 1;
			LastRowReached = false;
			this.employees = new List<Employee> ();
			await this.AddNewPage ();
		}

		public async Task AddNewPage()
		{
			// Skips the request while another page is loading or after the last page. A call made
			// at that moment is dropped, not queued.
			if(!isLoading && !LastRowReached)
			{
				ShowLoading(true);
				try
				{
					isLoading = true;

					var result = await this.GetEmployees();
					if (result)
					{
						// A new adapter is set for each page, built on the whole list loaded so
						// far.
						this.ListView.Adapter = adapter = new EmployeeListAdapter(this, this.employees, selectedEmployees);
					}
				}
				catch (Exception ex) {
                    ex.ECPrintException(this);
				}
				finally
				{
					isLoading = false;
					ShowLoading(false);
				}
			}
		}
	}
}
