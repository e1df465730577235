/*
 * Triggers paging: when the list is scrolled to its last row, it asks the container to append a
 * new page.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using PelriTra;

 
namespace DaltaRex.Adapters
{
	public class OnScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
	{
		IPagedListViewContainer container;

		public OnScrollListener(IPagedListViewContainer container)
		{
			this.container = container;
		}

		public void OnScroll (AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
			// For example first 15, visible 5 and total 20 gives 20 == 20, so more is loaded; an
			// empty list never loads.
			var loadMore = totalItemCount > 0 && (firstVisibleItem + visibleItemCount == totalItemCount);

			if (!container.isLoading && loadMore && !container.LastRowReached) {
				container.AddNewPage ();
			}
		}

		public void OnScrollStateChanged (AbsListView view, ScrollState scrollState)
		{
		}
	}
}
