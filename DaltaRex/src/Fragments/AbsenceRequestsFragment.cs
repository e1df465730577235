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
	/// Paged list of absence requests. Pages are fetched one at a time and appended to
	/// _listAbsenceRequests, which is also the list the adapter shows once the page is in. A row
	/// click indexes the adapter's rows, as a refresh replaces the list before its page has loaded.
	/// </summary>
	public class AbsenceRequestsFragment : BaseFragment, IPagedListViewContainer
	{
		private View _view;
    private ListView _ltvAbsenceRequests;
    public bool LastRowReached { get; protected set; }
    public bool isLoading { get; set; }
    private List<AbsenceRequestListVM> _listAbsenceRequests;
    private AbsenceRequestsApproveListAdapter _listAdapter;

    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, container, savedInstanceState);
      _view = inflater.Inflate(Resource.Layout.ListLayout, null);
      _ltvAbsenceRequests = _view.FindViewById<ListView>(Resource.Id.lvList);

      SetHasOptionsMenu(true);
      InitRefresh(_view, Resource.Id.pullToRefresh);

      _ltvAbsenceRequests.SetOnScrollListener(new OnScrollListener(this));
      _ltvAbsenceRequests.ItemClick += lvAbsenceRequests_ItemClick;
      UseSearchMenu = true;
      return _view;
    }

    public override async void OnResume()
    {
      base.OnResume();

      MyActivity.SupportActionBar.SetTitle(Resource.String.title_absence_requests);
      await Refresh();
    }

    /// <summary>
    /// Starts over from page 1 with a fresh list. If a load is still running, isLoading makes
    /// AddNewPage skip this call, and that load fetches page 1 for the fresh list instead.
    /// </summary>
    public override async System.Threading.Tasks.Task Refresh()
    {
      currentPage = 1; //Initial load page
      LastRowReached = false;

      _listAbsenceRequests = new List<AbsenceRequestListVM>();
      await AddNewPage();
    }
		
		private void lvAbsenceRequests_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			ECExceptionManager.ECSetBackgroundColorClick(e);

      AbsenceRequestListVM selectedItem = ((AbsenceRequestsApproveListAdapter)_ltvAbsenceRequests.Adapter) [e.Position];
      MyActivity.ShowFragment (new AbsenceRequestDetailsFragment () {SelectedRequest = selectedItem});
		}

    private async System.Threading.Tasks.Task<bool> GetAbsenceRequestsList()
    {
      try
      {
				if (_listAbsenceRequests == null)
				{
					_listAbsenceRequests = new List<AbsenceRequestListVM>();
				}

        // currentPage is 1-based and moves up only after the await returns. Page 1 with pageSize
        // 20 asks for rows 1 to 20.
        var list = _listAbsenceRequests;
        var result = await MelroRia.Client.GetAbsencesRequestsListAsync (null, searchQuery, currentPage, pageSize);
        // A refresh during the await started a new list; this page belongs to the old one.
        if (list != _listAbsenceRequests)
        {
          return await GetAbsenceRequestsList();
        }
        //Await the load time to increase the page counter and determine if we must load more data
        currentPage++;
        // A short page ends paging. With pageSize 20, a page of 7 rows sets LastRowReached, and so
        // does a null result. An exact multiple of pageSize costs one more call that comes back
        // empty.
        LastRowReached = (result == null || result.Count < pageSize);

        SetAbsenceType (result);
				if (result != null && 0 < result.Count)
				{
					_listAbsenceRequests.AddRange(result);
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
      // This guard stops the scroll listener from starting overlapping loads or asking for pages
      // past the end.
      if (!isLoading && !LastRowReached)
      {
        ShowLoading(true);
        try
        {
          isLoading = true;

          if (await GetAbsenceRequestsList())
          {
						MyActivity.RunOnUiThread(() =>
							{
								// The scroll position is read before the adapter changes, so that
								// appending a page keeps the rows that are already visible in
								// place.
								var currentFistVisiblePos = _ltvAbsenceRequests.FirstVisiblePosition;
								var v = _ltvAbsenceRequests.GetChildAt(0);
								// This is the pixel offset of the first visible row below the
								// list's top padding. It is 0 when no child is laid out yet.
								int offset = (v == null) ? 0 : (v.Top - _ltvAbsenceRequests.PaddingTop);

								if (_listAdapter != null)
								{
									_listAdapter.NotifyDataSetChanged();
								}
								else
								{
									_ltvAbsenceRequests.Adapter = new AbsenceRequestsApproveListAdapter(Activity, _listAbsenceRequests);
								}

								// At position 0 nothing is restored, so the first load still shows
								// the top of the list.
								if (currentFistVisiblePos > 0)
								{
									_ltvAbsenceRequests.SetSelectionFromTop(currentFistVisiblePos, offset);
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
					isLoading = false; ShowLoading(false);
				}
      }
    }

    private void SetAbsenceType(List<AbsenceRequestListVM> list)
    {
			if (list == null)
			{
				return;
			}

      foreach (AbsenceRequestListVM item in list) 
      {
        item.AbsenceType = GetAbsenceType(item.AbsenceType); //To put type string similar to the website
      }
    }


    /// <summary>
    /// Turns the service's message keys into localized text. Any other value, null included, passes
    /// through unchanged.
    /// </summary>
    private string GetAbsenceType(string type)
    {
      switch (type)
      {
        case "UIMessages.Sick":
          return GetString (Resource.String.absence_request_type_sick);
				case "UIMessages.Holiday":
          return GetString (Resource.String.absence_request_type_holiday);
				case "UIMessages.Vacation":
          return GetString (Resource.String.absence_request_type_vacation);
				case "UIMessages.Other":
          return GetString (Resource.String.absence_request_type_other);
        case "UIMessages.Absent":
          return GetString (Resource.String.absence_request_type_absent);
        default:
          return type;
      }
    }
	}
}
