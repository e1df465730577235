/*
 * Binds a list of timesheet entry view models to rows of an Android list and reuses row views
 * through a holder kept in each row's Tag. For each row it fills date, project, job and hours
 * labels, and stores the entry's identifier on the delete icon. A click on that icon raises
 * _LogToDelete with the identifier, so a subscriber can perform the deletion.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using PelriTra;

namespace DaltaRex.Adapters
{
	public class TimeSheetListAdapter : BaseAdapter<TimeSheetEntryVM> 
	{
		/// <summary>
		/// Kept by reference, so Count and the indexer reflect whatever the passed list holds.
		/// </summary>
		public List<TimeSheetEntryVM> items { get; private set; }
		private Activity context; // needed to inflate the view
		private readonly bool canedit;
		
		public TimeSheetListAdapter (Activity context, List<TimeSheetEntryVM> items, bool canedit)
		{
			this.canedit = canedit;
			this.context = context;
			this.items = items;
		}
		
		/// <summary>
		/// Raised with the identifier of the tapped entry, or -1 if the icon had no tag.
		/// </summary>
		public event System.Action<int> _LogToDelete;
		
		// number of cells
		public override int Count
		{
			get { return items.Count; }
		}
		
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			TimeSheetHolder holder = null;
			
			if (convertView == null)
			{
				holder = new TimeSheetHolder ();
				
				// A new row is inflated only when the list offers none to recycle; its looked-up
				// views are cached in the holder so later reuse skips FindViewById.
				convertView = context.LayoutInflater.Inflate (Resource.Layout.TimeSheetListRow, null);
				holder.lblMonth = convertView.FindViewById<TextView> (Resource.Id.lblMonth);
				holder.lblDay = convertView.FindViewById<TextView> (Resource.Id.lblDay);
				holder.lblProject = convertView.FindViewById<TextView> (Resource.Id.lblProject);
				holder.lblJob = convertView.FindViewById<TextView> (Resource.Id.lblJob);
				holder.lblHours = convertView.FindViewById<TextView> (Resource.Id.lblHours);
				holder.imgDelete = convertView.FindViewById<ImageView>(Resource.Id.imgDelete);
				convertView.Tag = holder;
			} else
			{
				holder = (TimeSheetHolder)convertView.Tag;
			}
			
			var item = items[position];
			
			//fill in your items
			holder.lblMonth.Text = item.Date.ToString("ddd").ToUpper() ;
			holder.lblDay.Text = item.Date.ToString("MMM dd");
			// A project name of "-1" marks a break entry and is shown with the localized Break
			// string instead.
			holder.lblProject.Text = item.ProjectName == "-1"? context.GetString(Resource.String.Break) : item.ProjectName;
			holder.lblJob.Text = item.JobName;
			holder.lblHours.Text = item.GetHours();
			
			// Delete log action
			holder.imgDelete.Tag = item.Identificator;
			// Recycled rows keep their handler, so removing it before adding ensures one click
			// raises one event.
			holder.imgDelete.Click -= ImgDelete_Click;
			holder.imgDelete.Click += ImgDelete_Click;
			if (!canedit)
			{
				// Without edit rights the delete icon is removed from layout entirely rather than
				// merely hidden.
				holder.imgDelete.Visibility = ViewStates.Gone;
			}
			System.ECExceptionManager.ECSetBackgroundColor(convertView, position);
			return convertView;
		}

		void ImgDelete_Click (object sender, System.EventArgs e)
		{
			// Reads back the identifier that GetView placed on the icon, because the row view may
			// have been recycled for another entry.
			var logidentificator = (int)((sender as ImageView).Tag ?? -1);
			if(_LogToDelete != null) 
			{
				_LogToDelete(logidentificator);
			}
		}
		
		/// <summary>
		/// The id is the row position, not the entry's identifier.
		/// </summary>
		public override long GetItemId (int position)
		{
			//return item's id
			return position;
		}
		
		public override TimeSheetEntryVM this[int position] 
		{	
			get { return items[position]; }
		}
	}
	
	/// <summary>
	/// Derives from Java.Lang.Object so an instance can be stored in View.Tag.
	/// </summary>
	public class TimeSheetHolder
		:Java.Lang.Object
	{
		public TextView lblMonth { get; set; }
		public TextView lblDay { get; set; }
		public TextView lblProject { get; set; }
		public TextView lblJob { get; set; }
		public TextView lblHours { get; set; }
		public ImageView imgDelete { get; set; }
	}
}
