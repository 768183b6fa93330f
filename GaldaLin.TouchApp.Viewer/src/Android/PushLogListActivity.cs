/*
 * Lists push-log entries newest first, maxGet at a time, and adds further pages as the user
 * scrolls. LoadData refreshes the store from the server once through LoadPushLogs(true). It then
 * binds the first page to a PushLogAdapter and sets an EndlessListView as the scroll listener,
 * whose loadMoreEvent adds more pages. Tapping an item opens PushLogDetailsActivity for a result.
 * An Ok result reloads the first page from the local store, and a "url" extra in it is passed back
 * to MainActivity before this activity finishes.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Linq;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;

using GaldaLin.TouchApp.PushLog;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
	/// Push log list activity.
    /// </summary>
    [Activity(ParentActivity=typeof(MainActivity))]
    public class PushLogListActivity : Activity
    {
		const string TAG = "PushLogListActivity";
        ListView lstView;
        PushLogAdapter adapter;
        List<Logs> currentList;
        EndlessListView endList;
        /// <summary>
        /// Page size used for the first load and for each later page.
        /// </summary>
        int maxGet = 10;

        /// <summary>
        /// Called when the activity is created.
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.pushlog_listview);

            Button BackBtn = FindViewById<Button>(Resource.Id.btnBackButton);
            BackBtn.Click += OnBackBtnPress;

            LoadData();
        }

        protected override void OnStart()
        {
            base.OnStart();
            HandleDisabled();
        }

        /// <summary>
        /// Loads the logs and sets up the list.
        /// </summary>
        private async void LoadData()
        {
            FrameLayout trBar = FindViewById<FrameLayout>(Resource.Id.includeTransBar);
            trBar.Visibility = global::Android.Views.ViewStates.Visible;
            lstView = FindViewById<ListView>(Resource.Id.lstPushLogs);

            // LoadData runs only from OnCreate, so this fetch and server refresh happen once per
            // activity instance.
            if(currentList == null)
            {
                currentList = await LoadPushLogs(true);
            }

            // With no entries there is no adapter, scroll listener or click handler, so onLoadMore
            // never fires.
            if(!currentList.Any())
            {
                trBar.Visibility = global::Android.Views.ViewStates.Gone;
                return;
            }

            endList = new EndlessListView(maxGet, 0);

            trBar.Visibility = global::Android.Views.ViewStates.Gone;

            adapter = new PushLogAdapter(this, currentList);
            lstView.Adapter = adapter;
            lstView.SetOnScrollListener(endList);
            lstView.ItemClick += OnItemClick;

            endList.loadMoreEvent += onLoadMore;
        }

        /// <summary>
        /// Loads the push logs.
        /// </summary>
        private async Task<List<Logs>> LoadPushLogs(bool serverRefresh)
        {
            var appInfo = AppCore.CurrentAppInfo;
            
            if(serverRefresh)
            {
                try
                {
                    // Every failure is logged and swallowed, so the list is still built from
                    // whatever the local store holds.
                    await AppCore.PushLogDB.RefreshDataAsync(30);
                }
                catch(AggregateException aex)
                {
                    // Flatten unwraps nested aggregates. Each inner exception returns true, so
                    // Handle rethrows nothing. WebExceptions are logged as warnings, and the rest
                    // as errors.
                    aex.Flatten().Handle(ex =>
                        {
                        if(ex is WebException)
                            {
                                TraceLog.Warn(TAG,"(Aggregated) {0} refreshing PushLogs - {1}",ex.GetType().Name, ex.Message);
                                return true;

                            }
                            else
                            {
                                TraceLog.Error(TAG,"(Aggregrated) Error refreshing PushLogs: {0} {1}", ex.GetType().Name, ex.Message);
                                return true;
                            }

                        }
                    );              
                }
                catch(WebException wex)
                {
                    TraceLog.Warn(TAG,"{0} refreshing PushLogs - {1}",wex.GetType().Name, wex.Message);

                }
                catch(Exception ex)
                {
                    TraceLog.Error(TAG,"EXCEPTION REFRESHING PUSH LOGS: {0} {1}",ex.GetType().Name, ex.Message);
                }
            }

            // First page: the maxGet newest entries.
            return AppCore.PushLogDB.GetLatestDescending().Take(maxGet).ToList();
        }

        /// <summary>
        /// Calls when the activity reutrns a result.
        /// </summary>
        /// <param name="requestCode">Request code.</param>
        /// <param name="resultCode">Result code.</param>
        /// <param name="intent">Intent.</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Skips all work when closing or when HandleDisabled has just redirected.
            if(IsFinishing || HandleDisabled()){return;}
            if(resultCode == Result.Ok)
            {
                // With serverRefresh false the method reaches no await, so it runs synchronously
                // and .Result returns at once instead of blocking on the network.
                currentList = LoadPushLogs(false).Result;

                lstView.RemoveAllViewsInLayout();

                // Replaces the adapter's rows with the reloaded first page, so entries added by
                // scrolling are dropped.
                adapter.RefreshLogs(currentList);

				// Only an Ok result carrying a non-empty "url" closes this list and hands the link
				// on to MainActivity.
				var url = data.GetStringExtra("url");
				if(!string.IsNullOrEmpty(url))
				{
					var sendIntent = new Intent(this, typeof(MainActivity));

					sendIntent.PutExtra("url",url);
					SetResult(Result.Ok, sendIntent);
					this.Finish();
				}
            }
        }

        /// <summary>
        /// Opens the details of the clicked log.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        public void OnItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            // The item id is used as an index into currentList, so the adapter's ids must match
            // positions in that list.
            int pos = (int)e.Id;
            Logs log = currentList[pos];

            var intent = new Intent(this, typeof(PushLogDetailsActivity));
            intent.PutExtra("id", log.Id);
            // The details activity's result comes back through OnActivityResult.
            StartActivityForResult(intent, 0);
        }

        public void OnBackBtnPress(Object sender, EventArgs e)
        {
            OnBackPressed();
        }

        /// <summary>
        /// Skips e.Page pages of maxGet entries from the newest logs and appends up to maxGet more; an
        /// empty fetch changes nothing.
        /// </summary>
        public void onLoadMore(Object sender, EndlessListEvent e)
        {
            // The store is queried again on every call; for example, page 2 with maxGet 10 skips
            // 20 entries and returns entries 21 to 30.
            var results = AppCore.PushLogDB.GetLatestDescending()
                                           .Skip(e.Page * maxGet)
                                           .Take(maxGet).ToList();

            if(results.Count == 0){return;}
            adapter.AddLogs(results);
        }

        /// <summary>
        /// Check the software if the software should be disabled.
        /// </summary>
        /// <returns><c>true</c>, if app should be disabled, <c>false</c> otherwise.</returns>
        private bool HandleDisabled()
        {
            if (AppCore.IsDisabled)
            {
                // Same redirect as in the details activity: opens DisabledAppActivity, sets
                // Canceled and finishes, returning true so callers stop.
                Intent intent = new Intent(this, typeof(DisabledAppActivity));
                intent.AddFlags(ActivityFlags.NoUserAction);
                this.StartActivity(intent);
                SetResult(Result.Canceled);
                this.Finish();
                return true;
            }
            return false;
        }
    }

}
