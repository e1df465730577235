/*
 * Shows employees in the platform multiple-choice row layout, with each row ticked when its
 * employee appears in SelectedItems. Rows are recycled through an EmployeeHolder kept in the
 * view's Tag. The tick is set again on every bind, so a recycled row never keeps another
 * employee's state, and this needs the parent to be a ListView. The indexer returns each
 * employee's FullName rather than the Employee itself.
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
	public class EmployeeListAdapter : BaseAdapter<string>
	{
		private Activity context;
		public List<Employee> items {get;private set;}
		/// <summary>
		/// Membership is tested with List.Contains, so it follows Employee's Equals.
		/// </summary>
		public List<Employee> SelectedItems {get; set;}

		public EmployeeListAdapter(Activity context, List<Employee> items, List<Employee> selectedItems) 
		{
			this.context = context;
			this.items = items;
			this.SelectedItems = selectedItems;
		}

		public override int Count {
			get {
				return items.Count;
			}
		}

		public override Android.Views.View GetView (int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			EmployeeHolder holder = null;
			if (convertView == null) 
			{
				holder = new EmployeeHolder();
				convertView = context.LayoutInflater.Inflate (
					Android.Resource.Layout.SimpleListItemMultipleChoice, null);
				holder.TextView1 = convertView.FindViewById<TextView> (Android.Resource.Id.Text1);
				convertView.Tag = holder;
			} 
			else 
			{
				holder = (EmployeeHolder)convertView.Tag;
			}

			//fill in your items
			holder.TextView1.Text = items [position].FullName;
			(parent as ListView).SetItemChecked (position, this.SelectedItems.Contains(items[position]));

			return convertView;
		}

		public override long GetItemId (int position)
		{
			// EmployeeID is converted to Int32 before being widened to the long id.
			return Convert.ToInt32(items[position].EmployeeID);
		}

		public override string this [int position] {  
			get { return items[position].FullName; }
		}

	}
}
