using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using Selmevik.WebClient;
using PelriTra;

using DaltaRex.Adapters;

namespace DaltaRex.Fragments
{
	/// <summary>
	/// Paged, searchable employee list. Picking a row opens that person's timecards.
	/// </summary>
	public class EmployeeSelectorFragment : BaseFragment, IPagedListViewContainer
	{
		private View _view;
    private ListView lvEmployees;
    public bool LastRowReached { get; protected set; }
    public bool isLoading { get; set; }
    private List<Employee> _employees;
    private EmployeeSimpleListAdapter listAdapter;

    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, container, savedInstanceState);
      _view = inflater.Inflate(Resource.Layout.ListLayout, null);
      lvEmployees = _view.FindViewById<ListView>(Resource.Id.lvList);

      SetHasOptionsMenu(true);
      InitRefresh(_view, Resource.Id.pullToRefresh);
      lvEmployees.SetOnScrollListener(new OnScrollListener(this));
      lvEmployees.ItemClick += lvEmployees_ItemClick;
      UseSearchMenu = true;
      return _view;
    }

    private void lvEmployees_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
			// A negative position, such as a header row, has no matching row in the adapter, so
			// the click is ignored.
			if (e.Position < 0)
			{
				return;
			}
			ECExceptionManager.ECSetBackgroundColorClick(e);

      // The adapter's rows are indexed, as a refresh replaces _employees before its page has
      // loaded.
      Employee selectedItem = ((EmployeeSimpleListAdapter)lvEmployees.Adapter) [e.Position];
			MyActivity.ShowFragment (new TimecardContainerFragment () {SelectedEmployeeId = selectedItem.EmployeeID, employeeName = selectedItem.FullName});
		}

    public override async void OnResume()
    {
      base.OnResume();

			MyActivity.SupportActionBar.SetTitle(Resource.String.title_who_is_in);
      await Refresh();
    }

    /// <summary>
    /// Starts from page 1 with an empty list. If a load is still running, that load fetches page 1
    /// for the new list instead.
    /// </summary>
    public override async System.Threading.Tasks.Task Refresh()
    {
      currentPage = 1; //Initial load page
      LastRowReached = false;

      _employees = new List<Employee>();
      await AddNewPage();
    }

    private async System.Threading.Tasks.Task<bool> getUsers()
    {
      try
      {
				if (_employees == null)
				{
					_employees = new List<Employee>();
				}

        // currentPage is 1-based and increases only after a successful await.
        var employees = _employees;
        var result = await MelroRia.Client.GetEmployeesAsync(null, searchQuery, currentPage, pageSize);
        // A refresh during the await started a new list; this page belongs to the old one.
        if (employees != _employees)
        {
          return await getUsers();
        }
        //Await the load time to increase the page counter and determine if we must load more data
        currentPage++;
        // Fewer rows than pageSize, or a null result, means this was the last page. With pageSize
        // 20, 12 rows ends paging.
        LastRowReached = (result == null || result.Count < pageSize);

				if (result != null && 0 < result.Count)
				{
					_employees.AddRange(result);
				}

				return true;
      }
			catch (Exception ex)
			{
				ECExceptionManager.ECPrintException(ex, Context);
				return false;
			}
    }

    public async System.Threading.Tasks.Task AddNewPage()
    {
      // Stops concurrent or past-the-end loads that the scroll listener could trigger.
      if (!isLoading && !LastRowReached)
      {
        ShowLoading(true);
        try
        {
          isLoading = true;
          if (await getUsers())
          {
						MyActivity.RunOnUiThread(
							() =>
							{
								// The scroll state is saved before the adapter update so the view
								// doesn't jump after rows are appended.
								var currentFistVisiblePos = lvEmployees.FirstVisiblePosition;
								var v = lvEmployees.GetChildAt(0);
								int offset = (v == null) ? 0 : (v.Top - lvEmployees.PaddingTop);

								if (listAdapter != null)
								{
									listAdapter.NotifyDataSetChanged();
								}
								else
								{
									lvEmployees.Adapter = new EmployeeSimpleListAdapter(Activity, _employees);
								}

								if (currentFistVisiblePos > 0)
								{
									lvEmployees.SetSelectionFromTop(currentFistVisiblePos, offset);
								}
							}
						);
          }
        }
				catch (Exception ex)
				{
					ECExceptionManager.ECPrintException(ex, Context);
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
