/*
 * Shows one week's schedule in a list, with a panel in its place when there is nothing to show.
 * MoveTo stores the date range, and Refresh fetches the schedule for that range, then either binds
 * it to the list through a WeeklyScheduleAdapter or shows the panel. OnCreateView builds the view,
 * wires swipe-to-refresh and starts the first fetch.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Selmevik.WebClient;
using DaltaRex.Adapters;
using PelriTra;
using System.Threading.Tasks;
using System.Collections.Generic;
using PelriTra.Constants;
using System.Net.Http;

namespace DaltaRex.Fragments 
{
	public class WeeklyScheduleFragment : BaseFragment 
	{
		View _view;

		private ListView listSchedule;

		/// <summary>
		/// The range sent to GetScheduleAsync. Only MoveTo sets it, so until MoveTo runs both
		/// fields hold default(DateTime).
		/// </summary>
		DateTime startDate;
		DateTime endDate;
		private RelativeLayout pnlNoSchedule;
		private TextView tbNoSchedule;
		private ImageView imgNoSchedule;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			_view = inflater.Inflate (Resource.Layout.weekly_fragment, null);

			listSchedule = _view.FindViewById<ListView>(Resource.Id.weekly_list);
			pnlNoSchedule = _view.FindViewById<RelativeLayout>(Resource.Id.no_schedule_layout); 
			tbNoSchedule = _view.FindViewById<TextView> (Resource.Id.tbNoSchedule);
			imgNoSchedule = _view.FindViewById<ImageView> (Resource.Id.imgNoSchedule);
			tbNoSchedule.Text = "";
			InitRefresh (_view, Resource.Id.swipe_container);
			// Refresh is not awaited, so the view is returned while the fetch is still running,
			// using whatever range MoveTo has set by then.
			Refresh ();

			return _view;
		}

		public async override Task Refresh()
		{
			try
			{
				// Both views are hidden while the request runs, so neither stale data nor a stale
				// message stays on screen.
				pnlNoSchedule.Visibility = ViewStates.Gone;
				listSchedule.Visibility = ViewStates.Gone;

				List<ScheduleReceiver> schedule = await MelroRia.Client.GetScheduleAsync(startDate, endDate);

				// A null result and an empty list are shown with different images, and only the
				// null case can raise an error message.
				if(schedule != null)
				{
					if(schedule.Count > 0)
						{
						pnlNoSchedule.Visibility = ViewStates.Invisible;
						listSchedule.Visibility = ViewStates.Visible;
						WeeklyScheduleAdapter adapter = new WeeklyScheduleAdapter(this.Activity, schedule);
						listSchedule.Adapter = adapter;
					}
					else
					{

						imgNoSchedule.SetImageResource(Resource.Drawable.iclock_sin_reloj);
						pnlNoSchedule.Visibility = ViewStates.Visible;
						listSchedule.Visibility = ViewStates.Invisible;
					}
				}
				else
				{

					imgNoSchedule.SetImageResource(Resource.Drawable.iclock_atencion);
					pnlNoSchedule.Visibility = ViewStates.Visible;
					listSchedule.Visibility = ViewStates.Invisible;
					if(Utilities.ErrorOcurred != ErrorTypes.None)
						(this.Activity as BaseActivity).ShowMessageByErrorType(Utilities.ErrorOcurred);
				}
			}
			catch (Exception ex)
			{
				// Views hidden at the start of Refresh stay hidden after an exception.
				ECExceptionManager.ECPrintException(ex, this.Context, null);
			}
		}

		public void MoveTo(int position)
		{
			// MoveTo does not refresh the view; Refresh must run afterwards to load the new week.
			startDate = DateTime.Now;
			endDate = DateTime.Now;
			// CalculateWeeks returns the start date and writes the end date through the out
			// argument.
			startDate = Utilities.CalculateWeeks(position, startDate, out endDate);
		}
	}
}
