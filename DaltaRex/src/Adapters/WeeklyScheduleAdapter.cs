/*
 * Renders schedule entries as rows, treating a negative AbsenceHours as a shift and zero or more
 * as an absence. Shifts show start and end times, a location and a project/job pair, while
 * absences show the hour count and shift name on the absence background. Rows whose end falls on a
 * later calendar date also show a cross-day panel, and the location and project texts are cut to
 * 27 characters.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PelriTra;

using Android.Graphics;

namespace DaltaRex.Adapters
{
	public class WeeklyScheduleListItemHolder : Java.Lang.Object
	{
		public TextView LblWeekDay { get; set; }
		public TextView LblMonthDay{ get; set; }
		public TextView LblStartDate { get; set; }
		public TextView LblEndDate { get; set; }
		public LinearLayout PnlTimesWraper{ get; set; }
		public LinearLayout PnlCrossDay { get; set; }
		public TextView LblCrossDay { get; set; }
		public TextView LblLocation { get; set; }
		public TextView LblProjectJobs { get; set; }

	}

	public class WeeklyScheduleAdapter : BaseAdapter<ScheduleReceiver>
	{
		private List<ScheduleReceiver> schedule;
		private Activity context;

		public WeeklyScheduleAdapter(Activity context, List<ScheduleReceiver> schedule) 
		{
			this.context = context;
			this.schedule = schedule;
		}

		public override ScheduleReceiver this[int position] {  get { return schedule [position]; } }
		
		public override int Count 
		{
			get { return schedule.Count; }
		}
		
		public override long GetItemId (int position)  
		{
			// Row ids come from the entry's Id rather than its position.
			return Convert.ToInt64(schedule[position].Id);
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			WeeklyScheduleListItemHolder holder = null;
            
			if (convertView == null) 
			{
				convertView = context.LayoutInflater.Inflate (Resource.Layout.weeklyscheduleitem, null);
				holder = new WeeklyScheduleListItemHolder();
				holder.LblStartDate = 	convertView.FindViewById<TextView>(Resource.Id.lblStartDate);
				holder.LblEndDate = convertView.FindViewById<TextView>(Resource.Id.lblEndDate);
				holder.LblWeekDay = convertView.FindViewById<TextView>(Resource.Id.tvWeekDay);
				holder.LblMonthDay = convertView.FindViewById<TextView>(Resource.Id.tvMonthDay);
				holder.LblCrossDay = convertView.FindViewById<TextView>(Resource.Id.lblCrossDay);
				holder.PnlCrossDay = convertView.FindViewById<LinearLayout>(Resource.Id.PnlCrossDay);
				holder.PnlTimesWraper = convertView.FindViewById<LinearLayout>(Resource.Id.pnlStartEndTime);
				holder.LblLocation = convertView.FindViewById<TextView>(Resource.Id.lblLocationCard);
				holder.LblProjectJobs = convertView.FindViewById<TextView>(Resource.Id.lblProjectJobCard);

				convertView.Tag = holder;
			} 

			// Holder is still null only for a recycled row, whose Tag carries the holder created
			// at inflation.
			if(holder ==null){
				holder = convertView.Tag as WeeklyScheduleListItemHolder;
			}
		
			ScheduleReceiver itemData = schedule [position];

			DateTime startDate = Converters.FromMls1970 (itemData.StartDateTime);
			DateTime endDate = Converters.FromMls1970 (itemData.EndDateTime);

			holder.LblWeekDay.Text = startDate.ToString ("ddd");
			holder.LblMonthDay.Text = startDate.ToString ("dd");

			// A shift with AbsenceHours -1 shows e.g. "08:00 AM - " and "04:30 PM"; an absence of
			// 7.5 hours shows an empty start and "7.50 " followed by the HrsAbrev string.
			holder.LblStartDate.Text = itemData.AbsenceHours < 0 ? startDate.ToString ("hh:mm tt - ") : string.Empty;
			holder.LblEndDate.Text = itemData.AbsenceHours < 0 ? endDate.ToString ("hh:mm tt") : itemData.AbsenceHours.ToString ("0.00 ") + context.GetString (Resource.String.HrsAbrev);
			// Dates are compared by calendar day, so a shift from Mon 22:00 to Tue 06:00 shows
			// "Tue" with the day of month and makes the panel visible; same-day shifts hide it
			// with Gone.
			holder.LblCrossDay.Text = startDate.Date < endDate.Date ? endDate.ToString ("ddd dd") : string.Empty;

			holder.PnlCrossDay.Visibility =  startDate.Date<endDate.Date ?  ViewStates.Visible : ViewStates.Gone;
			// Zero AbsenceHours counts as an absence here, matching the non-negative branch used
			// for the texts.
			holder.PnlTimesWraper.SetBackgroundResource(itemData.AbsenceHours>=0 ? Resource.Drawable.RowBackgroundAbsence : Resource.Drawable.RowBackground);
			holder.LblLocation.Text = itemData.AbsenceHours < 0 
				? string.IsNullOrEmpty(itemData.Location) ? context.GetString(Resource.String.NoLocation): itemData.Location
				: itemData.ShiftName;
			holder.LblLocation.Text = TruncateString(holder.LblLocation.Text);
			// For shifts with a job the text is project/job, using the Project resource string
			// when the project is empty; shifts without a job and all absences get an empty
			// string.
			holder.LblProjectJobs.Text = itemData.AbsenceHours < 0 
				? string.IsNullOrEmpty(itemData.Job) ? "" 
				: (string.IsNullOrEmpty(itemData.Project) ? context.GetText(Resource.String.Project) : itemData.Project) + "/" + itemData.Job 
				: "";
			holder.LblProjectJobs.Text = TruncateString(holder.LblProjectJobs.Text);

			convertView.ECSetBackgroundColor(position);
			return convertView;
		}
		/// <summary>
		/// Texts longer than 27 characters keep their first 24 and gain "...", so a 30-character
		/// text becomes 27 characters; null or empty becomes empty.
		/// </summary>
		private string TruncateString(string text){
			if (string.IsNullOrEmpty(text))
				return "";
			int maxChars = 27;
			if (text.Length <= maxChars)
				return text;
			return text.Remove(maxChars - 3) + "...";
		}
		
	}
}
