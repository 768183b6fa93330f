/*
 * Lets a preview user enter an email and application id, downloads that application's settings,
 * splash image and cached content, and then opens MainActivity. A demo button instead wipes the
 * local cache, app info file, push logs and notifications and opens MainActivity at once.
 * Non-preview builds go straight to MainActivity. OnCreate registers with GCM and wires the
 * buttons; SubmitPressed validates input, disables the controls and awaits SetupPreviewer, which
 * chains the app info lookup, the splash download, parallel app info and cache updates, and Azure
 * tag registration. The last successful email and id are kept in default shared preferences and
 * refilled on the next launch.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using GaldaLin.TouchApp.Viewer.Android.Webservice;
using Android.Preferences;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// SingleTop means a relaunch while this activity is on top reaches OnNewIntent instead of
    /// creating a second chooser.
    /// </summary>
    [Activity(MainLauncher = true, Icon = "@drawable/icon", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, AlwaysRetainTaskState = true)]
    public class ChoosePreviewActivity : Activity
    {
        const string TAG = "ChoosePreview";
        /// <summary>
        /// Shared-preference keys for the email and application id of the last preview setup that
        /// succeeded.
        /// </summary>
        const string PREF_KEY_EMAIL = "KEY_PREVIEW_EMAIL";
        const string PREF_KEY_APPID = "KEY_PREVIEW_APPID";

        /// <summary>
        /// Filled in OnCreate; OnDestroy nulls most of them, and SubmitPressed tests btnPreview for
        /// null to detect that the activity was destroyed during a download.
        /// </summary>
        Button btnPreview = null;
        Button btnDemo = null;
        EditText txtEmail = null;
        EditText txtAppId = null;
        TextView lblStatus = null;
        ProgressBar progressBar = null;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The main screen opens and this activity finishes before any layout, GCM registration
            // or button wiring happens.
            if (!AppCore.IsPreviewApp)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return;
            }

            // Set our view from the "ChoosePreview" layout resource
            SetContentView(Resource.Layout.ChoosePreview);

            // register bg for azure notifications
            // Start the Push Notification Registration so we can retieve a Push Notification Channel
            GcmService.RegisterGCM(this);

            // get views we need to interact with id typed strings
            btnPreview = FindViewById<Button>(Resource.Id.BtnPreview);
            btnDemo = FindViewById<Button>(Resource.Id.BtnDemo);
            txtEmail = FindViewById<EditText>(Resource.Id.PreviewEmail);
            txtAppId = FindViewById<EditText>(Resource.Id.PreviewAppId);
            lblStatus = FindViewById<TextView>(Resource.Id.PreviewStatus);
            progressBar = FindViewById<ProgressBar>(Resource.Id.PreviewProgress);

            // wire-up actions
            btnPreview.Click += SubmitPressed;
            // The reset steps run in order on the UI thread; only the Azure registration moves to
            // a background task, and MainActivity is started without waiting for it.
            btnDemo.Click += (e, f) =>
                {
                    // clear the old cache items
                    Cache.Instance.Clear();

                    // delete the existing appinfo (we dont care if this fails)
                    var appinfopath = Path.Combine(AppCore.DataPath, "appinfo.xml");
                    File.Delete(appinfopath);

                    // remove all the current push logs
                    AppCore.PushLogDB.DeleteAll();

                    // clear all notifications for the app
                    var notifMgr = this.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
                    notifMgr.CancelAll();

                    // Registering with an empty tag array is fire-and-forget: a failure reaches
                    // only the OnlyOnFaulted continuation, which logs the base exception.
                    Task.Run(() =>
                        {
                            // register with azure
                            GcmService.RegisterAzure(this, new string[0]);
                            return;
                        }).ContinueWith(t =>
                            {
                                TraceLog.Error(TAG, "Exception registering with azure with no tags for demo page: {0} {1}", t.Exception.GetBaseException().GetType().Name, t.Exception.GetBaseException().Message);
                            }, TaskContinuationOptions.OnlyOnFaulted);

                    // reload the app info
                    AppCore.ReloadAppInfo();

                    // ok, we are set to Preview app, start the the activity
                    var intent = new Intent(this, typeof(MainActivity));
                    // ClearTask together with NewTask empties the current task first, so Back from
                    // MainActivity does not return to this chooser.
                    intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                    this.StartActivity(intent);
                };

            // prefill saved data
            PrefillData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            btnPreview = null;
            btnDemo = null;
            txtEmail = null;
            txtAppId = null;
            progressBar = null;
        }

        /// <summary>
        /// Locks both buttons and both text fields while a setup runs, so a second submit cannot
        /// start a parallel download.
        /// </summary>
        private void SetUIEnabled(bool enable)
        {
            btnPreview.Enabled = enable;
            btnDemo.Enabled = enable;
            txtEmail.Enabled = enable;
            txtAppId.Enabled = enable;
            // The progress bar shows while the controls are disabled for a download.
            progressBar.Visibility = enable ? ViewStates.Invisible : ViewStates.Visible;
        }

        private void SavePrefillData()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Values are trimmed to match what SubmitPressed validated and sent; Apply writes them
            // to storage asynchronously.
            var editor = prefs.Edit();
            editor.PutString(PREF_KEY_EMAIL, txtEmail.Text.Trim());
            editor.PutString(PREF_KEY_APPID, txtAppId.Text.Trim());
            editor.Apply();
        }

        private void PrefillData()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Empty strings are the defaults before any successful setup, leaving both fields
            // blank.
            var email = prefs.GetString(PREF_KEY_EMAIL, string.Empty);
            var appid = prefs.GetString(PREF_KEY_APPID, string.Empty);

            txtEmail.Text = email;
            txtAppId.Text = appid;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Nothing else is done with the new intent; the existing screen and its field contents
            // stay as they are.
            if (IsFinishing)
            {
                return;
            }
        }

        /// <summary>
        /// async void because it is a Click handler; no caller observes its exceptions, so
        /// SetupPreviewer reports failure through its bool result instead.
        /// </summary>
        async void SubmitPressed(object sender, EventArgs evArgs)
        {
            var email = string.Empty;
            var appId = string.Empty;

            // validate the input
            email = this.txtEmail.Text.Trim();
            appId = this.txtAppId.Text.Trim();

            // Trim runs first, so input made only of spaces counts as missing and nothing is
            // downloaded.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(appId))
            {
                lblStatus.Text = "Email and Application Id are required";
                return;
            }

            SetUIEnabled(false);
            // False leaves the user on this screen with whatever status text SetupPreviewer last
            // wrote, so they can retry.
            var complete = await SetupPreviewer(email, appId);
            // OnDestroy cleared the views when the screen went away during the download.
            if (btnPreview == null)
            {
                return;
            }
            SetUIEnabled(true);

            // if we successfylly set the preview activity, start the parent activity
            if (complete)
            {
                // clear all notifications for the app
                var notifMgr = this.GetSystemService(global::Android.Content.Context.NotificationService) as NotificationManager;
                notifMgr.CancelAll();

                // reset last refreshed label
                AppCore.PushLogDB.ResetRefreshTimeout();

                // Only a successful setup saves the email and id, so the prefilled values are ones
                // that completed a setup.
                SavePrefillData();
                lblStatus.Text = string.Empty;

                var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Returns true only after the app info lookup, splash download, app info update and cache
        /// update all finish; an exception after the lookup is logged by the outer catch, which
        /// cancels the updater's downloads and returns false.
        /// </summary>
        private async Task<bool> SetupPreviewer(string email, string appid)
        {
            lblStatus.Text = "Downloading settings...";
            CacheUpdater updater = null;

            try
            {
                AppInfo appinfo;

                try
                {
                    // The inner try separates a lookup failure, shown to the user as missing
                    // connectivity, from later failures, which the outer catch only logs.
                    appinfo = await AppInfoCache.GetAppInfoAsync(email, appid);
                }
                catch (Exception ex)
                {
                    // probably no network
                    TraceLog.Error(TAG, "Error while getting app info: {0}\n{1}", ex.GetType().Name, ex.Message);
                    lblStatus.Text = "No connectivity.  Please connect to the internet and try again.";
                    return false;
                }

                updater = new CacheUpdater(email, appid);
                // A fresh token source for each setup; the outer catch cancels it to stop
                // downloads still running.
                updater.CancelTokenSource = new CancellationTokenSource();
                var progressReport = new Progress<Tuple<int, int>>((t) =>
                    {
                        if (this.progressBar == null)
                        {
                            return;
                        }
                        progressBar.Max = t.Item2;
                        progressBar.Progress = t.Item1;
                    });

                lblStatus.Text = "Downloading splash image...";
                var applicationView = await updater.GetAppViewAsync();

                try
                {
                    // Web errors are swallowed inside DownloadSplashImage, so the setup continues
                    // without a splash file; a null or malformed URL or a write error ends the
                    // setup through the outer catch.
                    await DownloadSplashImage(applicationView.Properties.AndroidProperties.ImageSplash);
                }
                catch (OperationCanceledException ex)
                {
                    // timed out, just stop
                    TraceLog.Error(TAG, "Timed:out downloading splash img");
                    lblStatus.Text =
                        @"Splash image did not load after 5 minutes. 
Touch screen to download it again during app startup.";
                    // After a cancelled download, the view passed to UpdateAppInfo carries no
                    // splash URL.
                    applicationView.Properties.AndroidProperties.ImageSplash = null;
                }

                // The app info update and the cache update run in parallel on the thread pool and
                // are joined at WhenAll.
                var updateAppInfoTask = Task.Run(() =>
                    AppCore.UpdateAppInfo(applicationView)
                );

                // Notification hub setup
                Task.Run(() =>
                    {
                        // The tag is the application id with an appId_ prefix, e.g. id 42
                        // registers tag appId_42; a failure is only logged and does not change the
                        // result.
                        GcmService.RegisterAzure(this, new string[]{"appId_" + appid});
                    }).ContinueWith(t =>
                        {
                            TraceLog.Error(TAG, "Exception registering preview app tags with Azure\n{0}", t.Exception.GetBaseException());
                        }, TaskContinuationOptions.OnlyOnFaulted);

                // Task.Run with a task-returning lambda unwraps, so updateCacheTask completes only
                // when the continuation does; rethrowing there turns a faulted or cancelled cache
                // update into a fault that WhenAll passes on.
                var updateCacheTask = Task.Run(() =>
                    updater.UpdateCache().ContinueWith(t =>
                        {
                            // validate and log results
                            if (t.IsFaulted)
                            {
                                // return error
                                throw t.Exception;
                            }
                            // a failed download cancels the others, so the update may end cancelled
                            if (t.IsCanceled)
                            {
                                throw new OperationCanceledException();
                            }
                        })
                );

                // If either task faults, awaiting WhenAll rethrows its first exception into the
                // outer catch.
                await Task.WhenAll(updateAppInfoTask, updateCacheTask);
                TraceLog.Error(TAG, "Preview content has been updates");

                return true;
            }
            catch (Exception ex)
            {
                TraceLog.Error(TAG, "Error setting up previewer! {0}\n{1}", ex.GetType().Name, ex.Message);

                // Cancelling on a background task keeps the UI thread free; updater is still null
                // when the failure came before it was assigned.
                Task.Run(() =>
                    {
                        if (updater == null)
                        {
                            return;
                        }

                        var updaterCancel = updater.CancelTokenSource;
                        if (updaterCancel != null)
                        {
                            updaterCancel.Cancel();
                            updaterCancel = null;
                        }
                    });
            }

            return false;
        }

        /// <summary>
        /// Returns the local splash path. It returns null if the request failed before the path was
        /// set. Web errors are logged and swallowed; IO and any other errors are logged and rethrown.
        /// </summary>
        private async Task<string> DownloadSplashImage(string splashUrlstr, CancellationToken cancelToken = default(CancellationToken))
        {
            string imgLocPath = null;
            // Built outside the try, so a null or malformed URL propagates to the caller without
            // being logged here.
            var splashUrl = new Uri(splashUrlstr);

            try
            {
                var request = (HttpWebRequest)HttpWebRequest.Create(splashUrl);
                // ConfigureAwait(false) lets the rest run off the UI thread, which is fine because
                // nothing below touches views; an HTTP error status surfaces as a WebException
                // from this call.
                var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
                // The token is checked once after the response arrives; the copy below does not
                // take it.
                cancelToken.ThrowIfCancellationRequested();

                // FileMode.Create below overwrites a splash file left by an earlier setup.
                imgLocPath = Path.Combine(AppCore.DataPath, AppCore.SPLASH_FILENAME);
                using (var stream = response.GetResponseStream())
                using (var localfileWriteStream = new FileStream(imgLocPath, FileMode.Create))
                {
                    await stream.CopyToAsync(localfileWriteStream).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    var webEx = (WebException)ex;
                    Uri respUri = null;

                    // Response is null when no HTTP response came back, as on a name-resolution or
                    // connect failure, so the logged response URI is then empty.
                    if (webEx.Response != null)
                    {
                        respUri = webEx.Response.ResponseUri;
                    }
                    TraceLog.Error(TAG, "Web Error downloading splash img - {0} {1} req:{2} resp:{3}", webEx.Status, webEx.Message, splashUrl, respUri);
                    return imgLocPath;
                }
                else
                {
                    TraceLog.Error(TAG, "Error downloading/writing splash img - {0} {1}", ex.GetType().Name, ex.Message);
                    // if we can't write the file (an IOException), dont bother trying to continue
                    // downloading content: every error but a web error stops the setup
                    throw;
                }
            }

            return imgLocPath;
        }
    }
}
