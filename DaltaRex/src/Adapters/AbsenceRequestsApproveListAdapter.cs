/*
 * Binds a list of AbsenceRequestListVM records to list rows, each showing the employee name above
 * the absence type. GetView inflates list_item_employee only when the ListView offers no recycled
 * row, and caches the three looked-up views in an IdDescItemHolder stored in the row's Tag. Later
 * binds read that holder back and only rewrite the texts.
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

namespace DaltaRex.Adapters
{
	public class AbsenceRequestsApproveListAdapter :BaseAdapter<AbsenceRequestListVM>
	{
		private Activity context;
		/// <summary>
		/// The caller's list is kept by reference, not copied.
		/// </summary>
		private List<AbsenceRequestListVM> items{ get; set; }

		public AbsenceRequestsApproveListAdapter (Activity context, List<AbsenceRequestListVM> Items) 
		{
			this.context = context;
			items = Items;
		}

		public override int Count {
			get {
				return items.Count;
			}
		}

		public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			IdDescItemHolder holder = null;

			if (convertView == null) 
			{
				holder = new IdDescItemHolder();
				convertView = context.LayoutInflater.Inflate (Resource.Layout.list_item_employee, null);
				holder.LblMainText = convertView.FindViewById<TextView> (Resource.Id.lblMainText);
				holder.LblSecondaryText = convertView.FindViewById<TextView> (Resource.Id.lblSecondaryText);
                holder.ImgvActionIndicator = convertView.FindViewById<ImageView>(Resource.Id.imgvActionIndicator);
				convertView.Tag = holder;
			} 
			else 
			{
				holder = convertView.Tag as IdDescItemHolder;
			}

			holder.LblMainText.Text = items [position].EmployeeName;
			holder.LblSecondaryText.Text = items [position].AbsenceType;
            ECExceptionManager.ECSetBackgroundColor(convertView, position);


			return convertView;
		}

		public override long GetItemId (int position)
		{
			// The row id comes from the record's ID, converted with Convert.ToInt64, not from its
			// position.
			return Convert.ToInt64 (items [position].ID);
		}

		public override AbsenceRequestListVM this [int position] {
			get {
				return items [position];
			}
		}
	}
}
