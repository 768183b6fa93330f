/*
 * Drives the settings screen: it shows the app cache size, lets the user update, fully update or
 * clear the cache, and opens the push log, preview chooser and home screens. OnStart sends the
 * user to a disabled screen if the app is disabled, and otherwise starts an async cache size
 * calculation. The lock keeps at most one calculation running at a time. The update buttons
 * confirm with a dialog first, then hand a pre-built request list to UpdateCache, which shows
 * cancellable progress. OnDestroy clears the label reference so a late size result is not written.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer.Android
{
    [Activity(Label = "Settings")]
    public class SettingsActivity : Activity
    {
        private const string TAG = nameof(SettingsActivity);

        /// <summary>
        /// The size calculation in flight, read and replaced only under _lock so RefreshCacheSize
        /// can tell whether one is still running.
        /// </summary>
        private Task _calcCacheTask;
        /// <summary>
        /// Null once OnDestroy has run; CalculateCacheSize checks this before each write because
        /// its await can outlive the activity.
        /// </summary>
        private TextView _txtCacheSize;
        private readonly object _lock = new object();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.settings);

            _txtCacheSize = FindViewById<TextView>(Resource.Id.se_txtCacheSize);

            var btnPushLogList = FindViewById<Button>(Resource.Id.se_btnPushLogList);
            var btnHome = FindViewById<Button>(Resource.Id.se_btnHome);
            var btnCacheUpdate = FindViewById<Button>(Resource.Id.se_btnCacheUpdate);
            var btnCacheUpdateAll = FindViewById<Button>(Resource.Id.se_btnCacheUpdateAll);
            var btnClearCache = FindViewById<Button>(Resource.Id.se_btnClearCache);
            var btnPreview = FindViewById<Button>(Resource.Id.se_btnPreview);

            // The preview button is shown and wired only in the preview build; otherwise it is
            // removed from the layout.
            if (!AppCore.IsPreviewApp)
            {
                btnPreview.Visibility = ViewStates.Gone;
            }
            else
            {
                btnPreview.Click += (e, f) =>
                {
                    var intent = new Intent(this, typeof(ChoosePreviewActivity));
                    intent.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(intent);
                };
            }

            btnPushLogList.Click += (e, f) =>
            {
                var intent = new Intent(this, typeof(PushLogListActivity));
                StartActivity(intent);
            };

            btnHome.Click += (e, f) =>
            {
                // Home leaves this screen the same way the back key does.
                OnBackPressed();
            };

            btnCacheUpdate.Click += AskUpdateCache;
            btnCacheUpdateAll.Click += AskUpdateAllCache;

            btnClearCache.Click += ((e, f) =>
            {
                new AlertDialog.Builder(this)
                .SetMessage("Clear Cache now?")
                .SetPositiveButton(global::Android.Resource.String.Yes, (s, t) =>
                {
                    // The label is refreshed after the clear so it shows the emptied size, and the
                    // WebView's own cache is cleared as well.
                    Cache.Instance.Clear();
                    RefreshCacheSize();
                    ClearWebViewCache();
                })
                .SetNegativeButton(global::Android.Resource.String.No, (s, v) => { })
                .Show();
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _txtCacheSize = null;

            lock (_lock)
            {
                // Cleared under the same lock RefreshCacheSize uses, so its null-or-completed
                // check sees a consistent value.
                _calcCacheTask = null;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // When disabled, the activity is already finishing, so the size calculation is
            // skipped.
            if (HandleDisabled())
                return;

            RefreshCacheSize();
        }

        private void AskUpdateCache(object sender, EventArgs args)
        {
            var updateEnumeration = Cache.Instance.GetNeededCacheUpdates(true);
            // Any() runs on the UI thread only to decide between dialog and toast; the full list
            // is built on the thread pool while the dialog is open.
            var anyUpdate = updateEnumeration.Any();
            // Started before the user answers, so UpdateCache usually awaits a finished list; if
            // the user taps No, the result is discarded.
            var updateRequests = Task.Run(() => updateEnumeration.ToList());

            if (anyUpdate)
            {
                new AlertDialog.Builder(this)
                .SetMessage("Update Cache now?")
                .SetPositiveButton(global::Android.Resource.String.Yes, (s, e) =>
                    {
                        UpdateCache(updateRequests);
                    })
                .SetNegativeButton(global::Android.Resource.String.No, (s, e) => { })
                .Show();
            }
            else
            {
                Toast.MakeText(this, "Cache Is Up To Date.", ToastLength.Short).Show();
            }
        }

        private void AskUpdateAllCache(object sender, EventArgs args)
        {
            var updateEnumeration = Cache.Instance.GetAllCacheUpdates();
            var anyUpdate = updateEnumeration.Any();
            var updateRequests = Task.Run(() => updateEnumeration.ToList());

            if (anyUpdate)
            {
                new AlertDialog.Builder(this)
                .SetMessage("Update App now?")
                .SetPositiveButton(global::Android.Resource.String.Yes, (s, e) =>
                {
                    UpdateCache(updateRequests);
                })
                .SetNegativeButton(global::Android.Resource.String.No, (s, e) => { })
                .Show();
            }
            else
            {
                Toast.MakeText(this, "App Is Up To Date.", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Runs on the UI thread via the dialog's Yes handler. A cancelled or failed update is logged
        /// here, as no caller observes this async void method, and the dialog is dismissed either
        /// way.
        /// </summary>
        private async void UpdateCache(Task<List<CacheUpdateRequest>> updateRequests)
        {
            var dialog = Shared.CreateProgressDialog(this, "Loading...");

            var cts = new CancellationTokenSource();
            // Cancelling the progress dialog cancels the token given to both ExecuteUpdates
            // passes.
            EventHandler cancelHandler = (o, e) => cts.Cancel();
            dialog.CancelEvent += cancelHandler;

            try
            {
                var requests = await updateRequests;

                // Created on the UI thread, so Progress posts each report back to it and the
                // dialog can be updated directly.
                var progress = new Progress<ProgressStatus>(s =>
                {
                    if (dialog != null)
                    {
                        dialog.Progress = s.Current;
                    }
                });

                await Cache.Instance.ExecuteUpdates(requests, cts.Token, progress);

                // After the first pass, the needed updates are queried again off the UI thread,
                // and a second pass runs only if any remain.
                requests = await Task.Run(() => Cache.Instance.GetNeededCacheUpdates(true).ToList());

                if (requests.Count > 0)
                {
                    await Cache.Instance.ExecuteUpdates(requests, cts.Token, progress);
                }
            }
            catch (Exception ex)
            {
                // This also catches the cancellation raised when the user cancels the dialog; the
                // dialog is still dismissed below.
                TraceLog.Warn(TAG, "Cache update did not complete: {0} - {1}", ex.GetType().Name, ex.Message);
            }

            dialog.CancelEvent -= cancelHandler;

            if (dialog != null)
            {
                dialog.Dismiss();
            }
        }

        private bool HandleDisabled()
        {
            if (AppCore.IsDisabled)
            {
                var intent = new Intent(this, typeof(DisabledAppActivity));
                intent.AddFlags(ActivityFlags.NoUserAction);
                StartActivity(intent);
                // The caller gets Canceled so it does not treat this screen as having produced a
                // result.
                SetResult(Result.Canceled);
                Finish();
                return true;
            }
            return false;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (IsFinishing || HandleDisabled())
                return;

            // Only an Ok result carrying a non-empty "url" extra is forwarded: it goes back to the
            // caller as a MainActivity intent and this screen closes.
            if (resultCode == Result.Ok)
            {
                var url = data.GetStringExtra("url");
                if (!string.IsNullOrEmpty(url))
                {
                    var intent = new Intent(this, typeof(MainActivity));
                    intent.PutExtra("url", url);
                    SetResult(Result.Ok, intent);
                    Finish();
                }
            }
        }

        private void ClearWebViewCache()
        {
            // A throwaway WebView is enough for this; ClearCache(true) also removes the disk cache
            // files, and the view is destroyed and disposed right after.
            var webView = new global::Android.Webkit.WebView(this);
            webView.ClearCache(true);
            webView.Destroy();
            webView.Dispose();
        }

        private void RefreshCacheSize()
        {
            if (_txtCacheSize == null)
                return;

            lock (_lock)
            {
                // If a calculation is still running, no new one is started, so the label shows
                // that run's result even if the cache changed meanwhile.
                if ((_calcCacheTask == null) || _calcCacheTask.IsCompleted)
                {
                    _calcCacheTask = CalculateCacheSize();
                }
            }
        }

        private async Task CalculateCacheSize()
        {
            if (_txtCacheSize == null)
                return;

            // The dash is a placeholder shown while the size is computed, and it stays if the
            // calculation throws.
            _txtCacheSize.Text = "-";

            try
            {
                var total = await Cache.Instance.GetCacheSizeAsync();

                // The activity may have been destroyed during the await.
                if (_txtCacheSize != null)
                {
                    // Zero bytes shows "0KB" without decimals.
                    var sizestr = "0KB";

                    if (total != 0)
                    {
                        double kb = total / 1024d;
                        // The switch is at 1000 KB, not 1024. For example, 512000 bytes is 500 KB
                        // and shows "500.00KB"; 1034240 bytes is 1010 KB and shows "0.99MB";
                        // 2097152 bytes shows "2.00MB".
                        if (kb >= 1000)
                        {
                            sizestr = string.Format("{0:F2}MB", kb / 1024);
                        }
                        else
                        {
                            sizestr = string.Format("{0:F2}KB", kb);
                        }
                    }

                    _txtCacheSize.Text = sizestr;
                }
            }
            catch (Exception e)
            {
                // Only the exception type is logged.
                TraceLog.Error(TAG, "Exception Calculating cache size: {0}", e.GetType().Name);
            }
        }
    }
}
