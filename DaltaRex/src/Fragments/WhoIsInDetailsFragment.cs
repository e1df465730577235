/*
 * Shows one employee's day status on a detail screen. The caller sets SelectedEmployeeIn and shows
 * the fragment. OnCreateView then inflates the layout, copies nine fields of that item into its
 * text views and sets the action bar title. Nothing is fetched or refreshed here, so the screen
 * shows the item as it was when its row was clicked.
 */
using System;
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


namespace DaltaRex.Fragments
{
	/// <summary>
	/// Read-only detail view of one employee's day status. SelectedEmployeeIn must be set before
	/// the view is created, because it is read here with no null check.
	/// </summary>
	public class WhoIsInDetailsFragment : BaseFragment
	{
		Android.Views.View _view;
		/// <summary>
		/// WhoIsInFragment sets this from the clicked row. That item's Schedule, TimeInOrLast,
		/// TimeOut and Status have already been turned from service keys into localized text, so
		/// they are shown as they are.
		/// </summary>
		public EmployeeDayStatusVM SelectedEmployeeIn {get;set;}

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			AddFragmentToGoBack(typeof(WhoIsInFragment));

			// With a null root, the layout parameters on the layout's root element are not
			// resolved against container.
			_view = inflater.Inflate(Resource.Layout.WhoIsInDetailsLayout, null);
			// Empty or null fields show "---" so that no label is left blank.
			_view.FindViewById<TextView>(Resource.Id.whoIsInDetailsTitle).Text         = !string.IsNullOrEmpty(SelectedEmployeeIn.Name) ? SelectedEmployeeIn.Name : "---";
      _view.FindViewById<TextView>(Resource.Id.whoIsInTimeIn).Text                = !string.IsNullOrEmpty(SelectedEmployeeIn.TimeInOrLast) ? SelectedEmployeeIn.TimeInOrLast : "---";
			_view.FindViewById<TextView>(Resource.Id.whoIsInTimeOut).Text               = !string.IsNullOrEmpty(SelectedEmployeeIn.TimeOut) ? SelectedEmployeeIn.TimeOut : "---";
			_view.FindViewById<TextView>(Resource.Id.whoIsInSchedule).Text              = !string.IsNullOrEmpty(SelectedEmployeeIn.Schedule) ? SelectedEmployeeIn.Schedule : "---";
			_view.FindViewById<TextView>(Resource.Id.whoIsInStatus).Text                = !string.IsNullOrEmpty(SelectedEmployeeIn.Status) ? SelectedEmployeeIn.Status : "---";
			// Department, Location, time clock name and job code are shown as the service sent
			// them, with no key mapping.
			_view.FindViewById<TextView>(Resource.Id.whoIsInDepartment).Text            = !string.IsNullOrEmpty(SelectedEmployeeIn.Department) ? SelectedEmployeeIn.Department : "---";
			_view.FindViewById<TextView>(Resource.Id.whoIsInLocation).Text              = !string.IsNullOrEmpty(SelectedEmployeeIn.Location) ? SelectedEmployeeIn.Location : "---";
      _view.FindViewById<TextView>(Resource.Id.whoIsInTimeClockName).Text          = !string.IsNullOrEmpty(SelectedEmployeeIn.TimeclockName) ? SelectedEmployeeIn.TimeclockName : "---";
      _view.FindViewById<TextView>(Resource.Id.whoIsInJobCode).Text               = !string.IsNullOrEmpty(SelectedEmployeeIn.JobCode) ? SelectedEmployeeIn.JobCode : "---";
			MyActivity.SupportActionBar.SetTitle (Resource.String.title_who_is_in_details);
			return _view;
		}
	}
}
