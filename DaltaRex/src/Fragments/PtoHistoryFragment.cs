/*
 * Loads PTO history in one request and shows it in a list view each time the fragment resumes.
 * Refresh writes to the list view that OnCreateView finds, so OnCreateView has to run first. There
 * is no paging or search here, and each successful refresh replaces the whole adapter with a new
 * one over the returned list.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.App;

using Selmevik.WebClient;
using PelriTra;

using DaltaRex.Adapters;

namespace DaltaRex.Fragments
{
	public class PtoHistoryFragment : BaseFragment
	{
    private View _view;
    private ListView lvPtoHistory;
    private List<AbsencesRequest> data;
    private PtoHistoryListAdapter adapter;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreateView(inflater, container, savedInstanceState);
      _view = inflater.Inflate(Resource.Layout.PtoHistoryLayout, null);
      lvPtoHistory = _view.FindViewById<ListView>(Resource.Id.lvHistory);
      lvPtoHistory.ChoiceMode = ChoiceMode.None; //Remove ListSelectorr
      SetHasOptionsMenu(true);
      return _view;
    }

    public override async System.Threading.Tasks.Task Refresh()
    {
      try
      {
        data = await MelroRia.Client.GetPtoHistoryAsync();
        // A null result leaves the current adapter and rows in place, and a message is shown only
        // when Utilities.ErrorOcurred holds an error type other than None.
        if (data != null)
        {
          adapter = new PtoHistoryListAdapter(Activity, data);
          lvPtoHistory.Adapter = adapter;
        }
        else
        {
          if (PelriTra.Utilities.ErrorOcurred != ErrorTypes.None)
            (this.Activity as BaseActivity).ShowMessageByErrorType(PelriTra.Utilities.ErrorOcurred);
        }
      }
			catch (Exception ex)
			{
				ECExceptionManager.ECPrintException(ex, Context);
			}
    }

    /// <summary>
    /// Refresh runs on every resume, so coming back to the fragment reloads the history.
    /// </summary>
    public override async void OnResume()
    {
      base.OnResume();
      await Refresh();
    }
	}
}
