/*
 * Shows a paged, searchable list of employees' status for the day and opens a details fragment for
 * a tapped row. OnResume calls Refresh, which resets to page 1 and loads the first page. The
 * scroll listener set up in OnCreateView is given the fragment itself. AddNewPage checks isLoading
 * and LastRowReached, fetches through getEmployeesIn, then rebinds the list on the UI thread.
 * getEmployeesIn advances currentPage, appends the page, and then replaces the server's message
 * keys in every row with localized strings.
 */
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
	/// Paged list of who is in today. Pages are appended to _listEmployeesIn, the same list the
	/// adapter shows once the page is in; row clicks index the adapter's rows.
	/// </summary>
	public class WhoIsInFragment : BaseFragment, IPagedListViewContainer
	{
		private View _view;
    private ListView _ltvWhoIsIn;
    /// <summary>
    /// Set once a page comes back null or shorter than pageSize, and while it is true AddNewPage
    /// does nothing until Refresh clears it.
    /// </summary>
    public bool LastRowReached { get; protected set; }
    /// <summary>
    /// True while a fetch is running, so AddNewPage skips any call made during that time, including
    /// the one from Refresh.
    /// </summary>
    public bool isLoading { get; set; }
    private List<EmployeeDayStatusVM> _listEmployeesIn;
    private WhoIsInSimpleListAdapter _listAdapter;

    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, container, savedInstanceState);
      _view = inflater.Inflate(Resource.Layout.ListLayout, null);

      _ltvWhoIsIn = _view.FindViewById<ListView>(Resource.Id.lvList);
      SetHasOptionsMenu(true);
      InitRefresh(_view, Resource.Id.pullToRefresh);
      _ltvWhoIsIn.SetOnScrollListener(new OnScrollListener(this));
      _ltvWhoIsIn.ItemClick += lvEmployeesIn_ItemClick;
      UseSearchMenu = true;
      return _view;
    }

    public override async void OnResume()
    {
      base.OnResume();

      MyActivity.SupportActionBar.SetTitle(Resource.String.title_who_is_in);
      await Refresh();
    }

    /// <summary>
    /// Starts over from page 1 with a fresh list. While a load is in progress, that load fetches
    /// page 1 for the fresh list instead.
    /// </summary>
    public override async System.Threading.Tasks.Task Refresh()
    {
      currentPage = 1; //Initial load page
      LastRowReached = false;

      _listEmployeesIn = new List<EmployeeDayStatusVM>();
      await AddNewPage();
    }
		
		private void lvEmployeesIn_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			ECExceptionManager.ECSetBackgroundColorClick(e);

			EmployeeDayStatusVM selectedItem = ((WhoIsInSimpleListAdapter)_ltvWhoIsIn.Adapter) [e.Position];
			MyActivity.ShowFragment (new WhoIsInDetailsFragment () {SelectedEmployeeIn = selectedItem});
		}

    private async System.Threading.Tasks.Task<bool> getEmployeesIn()
    {
      try
      {
				if (_listEmployeesIn == null)
				{
					_listEmployeesIn = new List<EmployeeDayStatusVM>();
				}

        var list = _listEmployeesIn;
        // Keeping a reference to the list in list lets the check below notice a Refresh that ran
        // while this request was pending.
        var result = await MelroRia.Client.GetEmployeesInAsync(searchQuery, currentPage, pageSize);
        // A refresh during the await started a new list; this page belongs to the old one.
        if (list != _listEmployeesIn)
        {
          // This retries with the currentPage that Refresh reset to 1, so the new list gets page 1
          // and the stale page is dropped, and isLoading stays true through the retry.
          return await getEmployeesIn();
        }
        //Await the load time to increase the page counter and determine if we must load more data
        currentPage++;
        // With a pageSize of 20, a page of 20 rows means more may follow, while 12 rows or a null
        // result marks the last page.
        LastRowReached = (result == null || result.Count < pageSize);

        if (result != null && 0 < result.Count)
          _listEmployeesIn.AddRange(result);

        // The mapping runs over the whole list, not just the new rows, so rows from earlier pages
        // go through it again.
        setEmployeesInStatus();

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
      if (!isLoading && !LastRowReached)
      {
        ShowLoading(true);
        try
        {
          isLoading = true;

          if (await getEmployeesIn())
          {
						// The list view is touched only on the UI thread, and the position and
						// offset are read before the data change so the view can be put back where
						// it was.
						MyActivity.RunOnUiThread(() =>
							{
								var currentFistVisiblePos = _ltvWhoIsIn.FirstVisiblePosition;
								var v = _ltvWhoIsIn.GetChildAt(0);
								// Offset is how far, in pixels, the first visible row's top lies
								// from the list's top padding, and it is 0 when there is no child
								// row.
								int offset = (v == null) ? 0 : (v.Top - _ltvWhoIsIn.PaddingTop);

								if (_listAdapter != null)
								{
									_listAdapter.NotifyDataSetChanged();
								}
								else
								{
									_ltvWhoIsIn.Adapter = new WhoIsInSimpleListAdapter(Activity, _listEmployeesIn);
								}

								// When the list is at position 0, nothing is restored.
								if (currentFistVisiblePos > 0)
								{
									_ltvWhoIsIn.SetSelectionFromTop(currentFistVisiblePos, offset);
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
					// Cleared even when the fetch or the UI post throws, so later scroll or
					// refresh calls can load again.
					isLoading = false; ShowLoading(false);
				}
      }
    }

    private void setEmployeesInStatus()
    {
      foreach (EmployeeDayStatusVM item in _listEmployeesIn) 
      {
        item.Schedule = GetStringProperty (item.Schedule);
        item.TimeInOrLast = GetStringProperty (item.TimeInOrLast);
        item.TimeOut = GetStringProperty (item.TimeOut);
        item.Status = GetStringProperty (item.Status);
      }
    }

    /// <summary>
    /// Turns the server's message keys into localized strings, and returns any other value, null
    /// included, unchanged.
    /// </summary>
    private string GetStringProperty(string property)
    {
      switch (property)
      {
        case "UIMessages.Who_Is_In_Not_Available":
          return MyActivity.GetString (Resource.String.who_is_in_not_available);
				case "UIMessages.Who_Is_In_State_Absent":
          return MyActivity.GetString (Resource.String.who_is_in_absent);
				case "UIMessages.Who_Is_In_State_ReportedAbsence":
          return MyActivity.GetString (Resource.String.who_is_in_reported);
				case "UIMessages.Who_Is_In_State_Working":
          return MyActivity.GetString (Resource.String.who_is_in_working);
				case "UIMessages.Who_Is_In_State_WorkingLate":
          return MyActivity.GetString (Resource.String.who_is_in_working_late);
				case "UIMessages.Who_Is_In_State_OutOfWork":
          return MyActivity.GetString (Resource.String.who_is_in_out_work);
				case "UIMessages.Who_Is_In_State_OutOfWorkLate":
          return MyActivity.GetString (Resource.String.who_is_in_out_work_late);
        default:
          return property;
      }
    }
	}
}
