using System;

using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// Class for an endless ListView
	/// Ports code from java/android
	/// </summary>
	public class EndlessListView : Java.Lang.Object, global::Android.Widget.AbsListView.IOnScrollListener
	{
		/// <summary>
		/// The delegate is not used; loadMoreEvent carries load requests.
		/// </summary>
		public delegate void onLoadMore(int page, int totalItemsCount);
		// The minimum amount of items to have below your current scroll position
		// before loading more.
		private int visibleThreshold = 5;
		// The current offset index of data you have loaded
		private int currentPage;
		// The total number of items in the dataset after the last load
		private int previousTotalItemCount = 0;
		// True if we are still waiting for the last set of data to load.
		private bool loading = true;
		/// <summary>
		/// Set when the threshold is reached; the load request is raised on the next scroll state
		/// change that is not idle.
		/// </summary>
		private bool allowLoad = false;
		// Sets the starting page index
		private int startingPageIndex = 0;

		public EndlessListView()
		{
			
		}
		public EndlessListView(int visibleThreshold, int startPage)
		{
			this.visibleThreshold = visibleThreshold;
			startingPageIndex = startPage;
			currentPage = startPage;
		}

		public void OnScroll(global::Android.Widget.AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
			// If the total item count is below the previous one, assume the
			// list is invalidated and should be reset back to initial state
			if (totalItemCount < this.previousTotalItemCount)
			{
				this.currentPage = this.startingPageIndex;
				this.previousTotalItemCount = 0;
				this.loading = true;
			}
			// If it’s still loading, we check to see if the dataset count has
			// changed, if so we conclude it has finished loading and update the current page
			// number and total item count.
			if (loading && (totalItemCount > previousTotalItemCount))
			{
				loading = false;
				previousTotalItemCount = totalItemCount;
				currentPage++;
			}
	 
			// If it isn’t currently loading, we check to see if we have breached
			// the visibleThreshold and need to reload more data.
			// If we do need to reload some more data, we execute onLoadMore to fetch the data.
			if (!loading && (totalItemCount - visibleItemCount) <= (firstVisibleItem + visibleThreshold))
			{
				loading = true;
				if (loadMoreEvent != null)
				{
					this.allowLoad = true;
				}
			}
		}
	 
		/// <summary>
		/// Going idle resets both flags, so the next non-idle state raises a load even without
		/// reaching the threshold. That path does not check loadMoreEvent for null.
		/// </summary>
		public void OnScrollStateChanged(global::Android.Widget.AbsListView view, global::Android.Widget.ScrollState scrollState)
		{
			if (scrollState == global::Android.Widget.ScrollState.Idle)
			{
				allowLoad = true;
				loading = false;
			}
			else
			{
				if (allowLoad)
				{
					allowLoad = false;
					// TotalItems is the item count of the dataset after the last load.
					loadMoreEvent(this, new EndlessListEvent { Page = this.currentPage, TotalItems = this.previousTotalItemCount});
				}
			}
		}

		public EventHandler<EndlessListEvent> loadMoreEvent;
	}

	public class EndlessListEvent : EventArgs
	{
		public EndlessListEvent()
			: base()
		{

		}
		public EndlessListEvent(int page, int totalItemsCount)
			: this()
		{
			this.Page = page;
			this.TotalItems = totalItemsCount;
		}

		public int Page { get; set; }
		public int TotalItems { get; set; }
	}
}
