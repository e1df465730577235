/*
 * Supplies rows for a side navigation menu. Each NavigationDrawerItem carries a title, an optional
 * subtitle and an icon resource, and NavigationDrawerListAdapter binds them to side_menu_row
 * views. A row's three child views are looked up once at inflation and cached in a
 * NavigationDrawerItemHolder held in the row's Tag, which every bind reads back.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using DaltaRex.Fragments;
using PelriTra;
using Android.Support.V4.App;

namespace DaltaRex.Adapters
{
	/// <summary>
	/// Derives from Java.Lang.Object because View.Tag only stores Java objects.
	/// </summary>
	public class NavigationDrawerItemHolder : Java.Lang.Object
	{
		public TextView Title { get; set; }
		public TextView Subtitle { get; set; }
		public ImageView Icon { get; set; }
	}

	public class NavigationDrawerItem
	{
		public String Text { get; set;}
		public String Subtitle { get; set; }
		public int ImageId { get; set;}
		public Type FragmentType { get; set;}

		public NavigationDrawerItem()
		{
		}
	}



	class NavigationDrawerListAdapter : BaseAdapter<NavigationDrawerItem>
	{
		FragmentActivity context;
		List<NavigationDrawerItem> items;

		public NavigationDrawerListAdapter(FragmentActivity context, List<NavigationDrawerItem> items) 
		{ 
			this.context = context;
			this.items = items;
		}

		public override NavigationDrawerItem this[int position]
		{  
			get { return items[position]; }
		}
		
		public override int Count 
		{
			get { return items.Count; }
		}
		
		public override long GetItemId (int position)  
		{
			// Ids are simply positions, since items have no identifier of their own.
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			TextView txtTitle;
			TextView txtSubtitle;
			ImageView imgIcon;

			if (convertView == null) 
			{
				convertView = context.LayoutInflater.Inflate (Resource.Layout.side_menu_row, null);
				NavigationDrawerItemHolder holder = new NavigationDrawerItemHolder()
				{
					Title = convertView.FindViewById<TextView> (Resource.Id.side_menu_row_title),
					Subtitle = convertView.FindViewById<TextView> (Resource.Id.side_menu_row_subtitle),
					Icon = convertView.FindViewById<ImageView> (Resource.Id.side_menu_row_icon)
				};

				convertView.Tag = holder;
			}

			txtTitle = ((NavigationDrawerItemHolder)convertView.Tag).Title;
			txtSubtitle = ((NavigationDrawerItemHolder)convertView.Tag).Subtitle;
			imgIcon = ((NavigationDrawerItemHolder)convertView.Tag).Icon;

			var item = items [position];

			txtTitle.Text = item.Text;
			// Invisible rather than Gone keeps the subtitle's space, so rows with and without a
			// subtitle share one layout.
			if (String.IsNullOrEmpty(item.Subtitle))
			{
				txtSubtitle.Visibility = ViewStates.Invisible;
			}
			else
			{
				// Set back to visible because a recycled row may have hidden it for an earlier
				// item.
				txtSubtitle.Visibility = ViewStates.Visible;
				txtSubtitle.Text = item.Subtitle;
			}
			imgIcon.SetImageResource(item.ImageId);

			return convertView;
		}
	}
}
