using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Widget;

using DaltaRex.Adapters;
using DaltaRex.Fragments;
using PelriTra;
using PelriTra.Constants;

namespace DaltaRex
{
	/// <summary>
	/// The signed-in screen: a drawer of the screens the user's role and permissions allow, each
	/// shown in content_frame, and the one back target that Back returns to.
	/// </summary>
	[Activity (Label = "SelmeVik", Icon = "@drawable/ic_icon")]
	public class MainActivity : BaseActivity
	{
		List<NavigationDrawerItem> items = new List<NavigationDrawerItem> ();
		Android.Support.V4.App.Fragment goBack;

		/// <summary>
		/// True for an administrator, who sees the admin screens and acts in the Admin role.
		/// </summary>
		public bool IsAdminView { get; private set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.activity_main);
			pnlLoading = FindViewById (Resource.Id.pnlLoading);
			drawerLayout = FindViewById<DrawerLayout> (Resource.Id.drawerLayout);
			MainToobar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.MainToobar);

			var user = Globals.LoggedInUserData;
			IsAdminView = user.IsAdmin;
			_preference.PutBoolean (DataStorageKeys.PREF_KEY_IS_ADMIN, IsAdminView);

			AddItem (user.CanUseMobileTime, Resource.String.TravelTimeTitle, typeof(TravelTimeFragment));
			AddItem (Utilities.HasPermition (PrivilegeTypeEnum.ViewTimeCard), Resource.String.drawer_timecard, typeof(TimecardContainerFragment));
			AddItem (IsAdminView && Utilities.HasPermition (new[] { PrivilegeTypeEnum.ViewEmployees, PrivilegeTypeEnum.ViewTimeCard }), Resource.String.drawer_timecards, typeof(EmployeeSelectorFragment));
			AddItem (user.IsTimeSheetUser, Resource.String.drawer_timesheet, typeof(TimeSheetContainerFragment));
			AddItem (IsAdminView && Utilities.HasPermition (PrivilegeTypeEnum.ManageTimeSheet), Resource.String.drawer_timesheets, typeof(TimeSheetUserListFragment));
			AddItem (Utilities.HasPermition (PrivilegeTypeEnum.ViewSchedules), Resource.String.drawer_schedule, typeof(WeeklyScheduleContainerFragment));
			AddItem (Utilities.HasPermition (PrivilegeTypeEnum.AbsenceRequests), Resource.String.pto, typeof(PtoMainFragment));
			AddItem (IsAdminView && Utilities.HasPermition (PrivilegeTypeEnum.ApproveAbsenceRequests), Resource.String.title_absence_requests, typeof(AbsenceRequestsFragment));
			AddItem (IsAdminView && Utilities.HasPermition (PrivilegeTypeEnum.ViewWhosIn), Resource.String.title_who_is_in, typeof(WhoIsInFragment));
			AddItem (IsAdminView && Utilities.HasPermition (PrivilegeTypeEnum.ViewGeoPunches), Resource.String.employeesGoepuncTitle, typeof(GeoPuncUsersFragment));
			AddItem (IsAdminView && Utilities.HasPermition (PrivilegeTypeEnum.AddTimeRecords), Resource.String.AddTimeFragment_btnAddTime, typeof(AddTimeFragment));
			AddItem (true, Resource.String.settings, typeof(PreferecesFragment));
			AddItem (Utilities.HasEWFM, Resource.String.drawer_ewfm, typeof(EWFMFragment));
			AddItem (true, Resource.String.drawer_log_off, typeof(LogOffFragment));

			var drawerList = FindViewById<ListView> (Resource.Id.left_drawer);
			drawerList.Adapter = new NavigationDrawerListAdapter (this, items);
			drawerList.ItemClick += (sender, e) => SelectItem (items [e.Position].FragmentType);

			// A punch reminder's notification opens the clock screen.
			var reminder = Utilities.IsReminderEvent || Utilities.IsReminderEventTravelTime;
			Utilities.IsReminderEvent = Utilities.IsReminderEventTravelTime = false;
			ShowFragment (reminder ? typeof(TravelTimeFragment) : items [0].FragmentType);
		}

		void AddItem (bool visible, int text, Type fragment)
		{
			if (visible)
			{
				items.Add (new NavigationDrawerItem { Text = GetString (text), FragmentType = fragment });
			}
		}

		/// <summary>
		/// LogOffFragment and EWFMFragment are never shown: one logs off, the other hands the
		/// session over to the scheduling app through the ec://sso/start link.
		/// </summary>
		void SelectItem (Type fragment)
		{
			drawerLayout.CloseDrawers ();
			goBack = null;
			if (fragment == typeof(LogOffFragment))
			{
				RestartApp ();
			}
			else if (fragment == typeof(EWFMFragment))
			{
				OpenUrl ("ec://sso/start");
			}
			else
			{
				ShowFragment (fragment);
			}
		}

		public void AddFragmentToGoBack (Type fragment)
		{
			AddFragmentToGoBack ((Android.Support.V4.App.Fragment)Activator.CreateInstance (fragment));
		}

		public void AddFragmentToGoBack (Android.Support.V4.App.Fragment fragment)
		{
			goBack = fragment;
		}

		/// <summary>
		/// Shows the back target once; without one Back leaves as usual.
		/// </summary>
		public override void OnBackPressed ()
		{
			var fragment = goBack;
			goBack = null;
			if (fragment != null)
			{
				ShowFragment (fragment);
			}
			else
			{
				base.OnBackPressed ();
			}
		}
	}
}
