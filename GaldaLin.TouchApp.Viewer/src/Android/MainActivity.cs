/*
 * Hosts the app's web content in a main WebView, with a second WebView as a footer, a splash
 * image, a status bar and a settings row. OnCreate reads the current app info and configures both
 * WebViews through SetupWebview. It then loads either a URL from a push intent or the home URL,
 * and finally the footer. Touches on the main WebView go through OnTouch into a GestureDetector
 * whose GestureDelegator raises scroll and fling events: scrolls drive a pull-to-refresh
 * indicator, and flings show or hide the settings row, which a cancellable timer hides again.
 * Connectivity changes arrive through ConnectivityChanged and update mIsOnline, which gates status
 * messages, push-log refreshes and cache updates started from page-load events. Page errors on
 * connect or host lookup redirect to a local offline asset.
 */
using System;
using System.Net;
using System.Web;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Handling orientation, keyboard and screen-size changes in the activity keeps Android from
    /// recreating it on rotation, so WebView state survives; SingleTask keeps one instance, and
    /// later launch intents arrive in OnNewIntent.
    /// </summary>
    [Activity (
        MainLauncher = false,
        Icon="@drawable/icon",
        ConfigurationChanges=ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        HardwareAccelerated = true,
        LaunchMode = LaunchMode.SingleTask
    )]
    public class MainActivity : Activity, IDownloadListener, IConnectivityListener, global::Android.Views.View.IOnTouchListener
    {
        #region Properties
        private const string TAG = "MainActivity";

        // Inner UI members
        private WebView htmlView;
        /// <summary>
        /// Loaded from the app info's FooterBaseUri; hidden when that URL is empty or when the
        /// measured page height comes back as 0.
        /// </summary>
        private WebView footerView;
        private TextView htmlStatus;
        private ProgressBar loadingSpinner;

        private ConnectivityReceiver connReceiver;
        private ImageView refreshPullDown;

        private GeoLocPromptFragment geoFrag;

        /// <summary>
        /// When non-empty, LoadFooter loads this instead of FooterBaseUri.
        /// </summary>
        public string sFooterUrl;
        /// <summary>
        /// Set in SetupWebview to the demo asset page or to the mapped web URL, and loaded in
        /// OnCreate when no push URL is handled.
        /// </summary>
        private string sHomeUrl = string.Empty;

        /// <summary>
        /// Kept URL-encoded so PageError can append it as the "url" query value of the offline
        /// asset page.
        /// </summary>
        private string sLastWorkingUrl = string.Empty;
        /// <summary>
        /// PageLoaded compares against this so that a failed URL finishing loading is not recorded
        /// as the last working URL.
        /// </summary>
        private string sLastErrorUrl = string.Empty;

        private DelegatingWebChromeClient chromeClient;
        private DelegatingWebViewClient webViewClient;
        private FooterWebViewClient footerWebViewClient;
        /// <summary>
        /// Set from ActiveNetworkInfo in OnCreate and then by ConnectivityChanged; gates the
        /// push-log refresh, cache updates and the offline status bar.
        /// </summary>
        protected bool mIsOnline;
        /// <summary>
        /// Set after the footer page first finishes; LoadPushLog does not call the footer's
        /// showCounter script before then.
        /// </summary>
        private bool mIsFooterLoaded;
        /// <summary>
        /// Starts true because the layout opens on the splash; showSplash and hideSplash use it so
        /// repeated calls do nothing.
        /// </summary>
        private bool showingSplash = true;

        /// <summary>
        /// Armed by OnScrollGesture once the pull passes _pullLimit, and consumed on the next touch
        /// Up, which reloads the page.
        /// </summary>
        private bool pleaseRefresh;
        /// <summary>
        /// Y of the first Move event seen while the page is at the top and the finger is inside
        /// _pullDownTouchArea; null means no pull is in progress. It is cleared on every Up.
        /// </summary>
        private float? htmlScrollOffset;
        /// <summary>
        /// Pull distances are fractions of the screen height. For 2000 px they are 300 px to arm a
        /// refresh, 80 px before the icon starts rotating, and a 400 px band at the top where a
        /// pull can start.
        /// </summary>
        private float _pullLimit;
        private float _pullLimitThreshold;
        private float _pullDownTouchArea;

        /// <summary>
        /// Time the settings row stays visible after the last interaction before QueueHideSettings
        /// hides it.
        /// </summary>
        private const int SETTINGS_HIDE_DELAY_MS = 3000;

        /// <summary>
        /// Guards _cancelHideSettings, the source for the one pending auto-hide; each
        /// QueueHideSettings call replaces it.
        /// </summary>
        private readonly object _lock = new object();
        private System.Threading.CancellationTokenSource _cancelHideSettings;

        public LinearLayout webViewBackLayout;
        public LinearLayout settingsLayout;

        /// <summary>
        /// Vertical fling velocity needed to toggle the settings row, scaled by screen density: 480
        /// dpi gives 1680 px/s.
        /// </summary>
        private float _minFlingPixels;
        private GestureDetector _gestureDetector;
        private GestureDelegator _gestureDelegator;

        /// <summary>
        /// Turns SimpleOnGestureListener callbacks into events the activity subscribes to; when no
        /// handler is attached, it falls back to the base behaviour.
        /// </summary>
        public class GestureDelegator : global::Android.Views.GestureDetector.SimpleOnGestureListener
        {
            public event EventHandler<GestureDetector.ScrollEventArgs> ScrollEvent;
            public event EventHandler<GestureDetector.FlingEventArgs> FlingEvent;

            #region SimpleOnGestureListener

            public override bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                // Copying the delegate to a local means a handler removed after the null check
                // cannot cause a null invocation.
                EventHandler<GestureDetector.ScrollEventArgs> wrapper = this.ScrollEvent;
                if (wrapper == null)
                    return base.OnScroll (e1, e2, distanceX, distanceY);

                // Handled starts false and is returned to the GestureDetector as "consumed";
                // OnScrollGesture does not change it.
                var args = new GestureDetector.ScrollEventArgs(false, e1, e2, distanceX, distanceY);
                wrapper(this, args);
                return args.Handled;
            }

            public override bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                EventHandler<GestureDetector.FlingEventArgs> wrapper = this.FlingEvent;
                if (wrapper == null)
                    return base.OnFling (e1, e2, velocityX, velocityY);

                // Same pattern as OnScroll; OnFlingGesture leaves Handled false as well.
                var args = new GestureDetector.FlingEventArgs(false, e1, e2, velocityX, velocityY);
                wrapper(this, args);
                return args.Handled;
            }

            #endregion
        }
        #endregion

        #region Activity Lifecycle
        /// <summary>
        /// Order matters: views and gesture wiring first, then the app-info check, connectivity,
        /// splash, SetupWebview (which creates the clients the receiver and footer need), the first
        /// page load and finally the footer.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            // Must run before any FindViewById call, since those look up views in this layout.
            SetContentView (Resource.Layout.Main);
            showingSplash = true;

            htmlView = this.FindViewById<WebView>(Resource.Id.HtmlView);
            footerView = this.FindViewById<WebView>(Resource.Id.FooterWebView);
            htmlStatus = this.FindViewById<TextView>(Resource.Id.HtmlStatus);
            loadingSpinner = this.FindViewById<ProgressBar>(Resource.Id.LoadingSpinner);
            webViewBackLayout = this.FindViewById<LinearLayout>(Resource.Id.webViewBackLayout);

            var btnFixConnectivity = this.FindViewById<Button>(Resource.Id.btnFixConnectivity);
            settingsLayout = this.FindViewById<LinearLayout>(Resource.Id.main_settings_row);

            refreshPullDown = this.FindViewById<ImageView>(Resource.Id.refreshPullDown);
            // These thresholds are computed once here; screen-size changes do not recreate the
            // activity, so they keep the creation-time height.
            _pullLimit = this.Resources.DisplayMetrics.HeightPixels * 0.15f;
            _pullLimitThreshold = this.Resources.DisplayMetrics.HeightPixels * 0.04f;
            _pullDownTouchArea = this.Resources.DisplayMetrics.HeightPixels * 0.2f;

            _minFlingPixels = (int)this.Resources.DisplayMetrics.DensityDpi * 3.5f;

            // Reuses back handling, so from the offline page the WebView returns to the previous
            // history entry.
            btnFixConnectivity.Click += (e,f) => OnBackPressed();

            var btnSettings = this.FindViewById<ImageButton>(Resource.Id.main_settings);
            btnSettings.Click += (e,f) => this.StartActivity(typeof(SettingsActivity));
            
            var btnRefresh = this.FindViewById<ImageButton>(Resource.Id.main_refresh);
            // HardRefresh is raised before a user-triggered reload and lowered again in PageLoaded
            // or PageError.
            btnRefresh.Click += (e,f) => {
                webViewClient.HardRefresh = true;
                htmlView.Reload();
            };

            _gestureDelegator = new GestureDelegator();
            _gestureDelegator.ScrollEvent += OnScrollGesture;
            _gestureDelegator.FlingEvent += OnFlingGesture;
            _gestureDetector = new GestureDetector(this, _gestureDelegator);

            // Starts the auto-hide timer so the settings row disappears after
            // SETTINGS_HIDE_DELAY_MS unless the user interacts.
            QueueHideSettings();
            htmlView.SetOnTouchListener(this);

            // Error loading appinfo.xml
            if(AppCore.CurrentAppInfo == null) {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Critical Error");
                alert.SetMessage("Could not read appinfo.xml file.");
                alert.SetCancelable(false);
                alert.Show();

                TraceLog.Error(TAG, "Could not read appinfo.xml file. Check the built apk for an appinfo.xml in the Assets folder");
                return;
            }

            // A null ActiveNetworkInfo means no network, so the app starts offline.
            var networkInfo = ((ConnectivityManager)this.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
            this.mIsOnline = networkInfo == null ? false : networkInfo.IsConnectedOrConnecting;

            this.loadSplash();

            SetupWebview();
            // Created after SetupWebview because it takes the webViewClient; it is registered only
            // in OnResume.
            connReceiver = new ConnectivityReceiver(mIsOnline, this, webViewClient);
            GcmService.RegisterGCM(this);
            // HandlePushIntent returns false for intents without a URL or with external URLs, so
            // the home page still loads in those cases.
            if(!HandlePushIntent(this.Intent))
                htmlView.LoadUrl(sHomeUrl);

            // Requires footerWebViewClient, which SetupWebview created above.
            LoadFooter();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // A finishing activity, or one that HandleDisabled just redirected, ignores the
            // intent.
            if(IsFinishing || HandleDisabled())
                return;

            HandlePushIntent(intent);
        }

        /// <summary>
        /// async void: the base call runs first, then the app info refresh is awaited. Its failure
        /// is only logged, and the status bar is still updated afterwards.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            try {
                // Update AppInfo
                await DisabledAppActivity.UpdateAppInfo(this);
                HandleDisabled();
            }
            catch(Exception err)
            {
                TraceLog.Error(TAG, "Exception updating AppInfo: {0} - {1}", err.GetType().Name, err.Message);
            }

            // The offline message is shown only for apps of the online type; other types always
            // hide the status bar here.
            if (!mIsOnline && AppCore.CurrentAppInfo?.AppType == AppConsts.APPTYPE_ONLINE) {
                this.showStatusbar(Resource.String.statusbar_offline);
            } else {
                this.hideStatusbar();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Connectivity is read again on resume because the receiver is unregistered while
            // paused and would have missed changes.
            if (connReceiver != null) {
                var connected = false;
                NetworkInfo networkInfo = ((ConnectivityManager)this.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
                if(networkInfo != null)
                    connected = networkInfo.IsConnectedOrConnecting;

                connReceiver.SetNetworkAvailability(connected);
                connReceiver.RegisterSelf(this);
            }

            // The flag is cleared before the reload so it triggers one refresh of the footer and
            // page.
            if(PersistentLayer.Instance.GetBool("KEY_WEBVIEW_REFRESH", false)) {
                PersistentLayer.Instance.Edit()
                    .PutBool("KEY_WEBVIEW_REFRESH", false)
                    .Commit();
                LoadFooter();
                htmlView.Reload();
            }

            // Load new log stats
            LoadPushLog();
        }

        protected override void OnPause()
        {
            base.OnPause();

            if(connReceiver != null)
                connReceiver.UnregisterSelf(this);
        }

        /// <summary>
        /// Leaves any custom view the chrome client is showing when the activity is no longer
        /// visible.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            if(chromeClient != null && chromeClient.IsCustomViewShowing) {
                chromeClient.OnHideCustomView();
            }
        }

        /// <summary>
        /// The pending auto-hide is cancelled first. Then clients and listeners are detached from
        /// the WebViews, and fields are nulled. The null checks in LoadPushLog, hideStatusbar and
        /// QueueHideSettings rely on these fields being null after destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            CancelHideSettings();
            _gestureDelegator = null;
            _gestureDetector = null;

            // Explicitly null out child objects
            htmlView.SetWebChromeClient(null);
            htmlView.SetWebViewClient(null);
            htmlView.SetOnTouchListener(null);
            htmlView.SetDownloadListener(null);
            footerView.SetWebViewClient(null);
            
            chromeClient = null;
            webViewClient = null;
            connReceiver = null;
            htmlView = null;
            loadingSpinner = null;
            htmlStatus = null;
            footerView = null;
            footerWebViewClient = null;
            
            htmlStatus = null;
            webViewBackLayout = null;
            settingsLayout = null;
            
            refreshPullDown = null;

            geoFrag = null;
        }

        /// <summary>
        /// Back first closes a custom view, then walks WebView history, and only then leaves the
        /// activity.
        /// </summary>
        public override void OnBackPressed()
        {
            if(chromeClient != null && chromeClient.IsCustomViewShowing) {
                chromeClient.OnHideCustomView();
            } else if(htmlView.CanGoBack()) {
                htmlView.GoBack();
            } else {
                base.OnBackPressed();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if(IsFinishing || HandleDisabled()) {
                return;
            }

            // A result of Ok with a non-empty "url" extra is loaded into the main WebView; other
            // results are ignored.
            if(resultCode == Result.Ok)
            {
                var url = data.GetStringExtra("url");
                if(!string.IsNullOrEmpty(url)) {
                    LoadUrl(url);
                }
            }
        }

        /// <summary>
        /// Returns true after starting DisabledAppActivity and finishing this one; callers stop
        /// their own work when it does.
        /// </summary>
        private bool HandleDisabled()
        {
            if(AppCore.IsDisabled) {
                Intent activity = new Intent(this, typeof(DisabledAppActivity));
                activity.AddFlags(ActivityFlags.NoUserAction);
                this.StartActivity(activity);
                this.Finish();
                return true;
            }
            return false;
        }
        #endregion

        #region Load / Event Logic

        /// <summary>
        /// Called from OnCreate and again from OnResume when a refresh is requested.
        /// </summary>
        private void LoadFooter()
        {
            var appInfo = AppCore.CurrentAppInfo;
            var url = appInfo.FooterBaseUri;

            footerView.Settings.JavaScriptEnabled = true;
            // Removing before adding keeps repeated LoadFooter calls from subscribing
            // OnFooterPageLoaded more than once.
            footerWebViewClient.PageFinished -= OnFooterPageLoaded;
            footerWebViewClient.PageFinished += OnFooterPageLoaded;

            if(string.IsNullOrEmpty(url)) {
                footerView.Visibility = ViewStates.Gone;
            } else {
                // IsLoaded is reset before each load of the footer page.
                footerWebViewClient.IsLoaded = false;

                if(!string.IsNullOrEmpty(sFooterUrl))
                    url = sFooterUrl;
                footerView.LoadUrl(url);
                footerView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Runs after each footer page load. On API 19+ it asks the page for its body height, which
        /// UpdateFooterHeight receives; below 19 the footer stays visible. It then marks the footer
        /// loaded, refreshes the push counter, and when online passes any cache requests on to
        /// UpdateCache.
        /// </summary>
        public void OnFooterPageLoaded(object sender, WebViewLoadedEventArgs args)
        {
            var callback = new JSCallback();
            callback.OnReceiveCallback += UpdateFooterHeight;

            if((int)global::Android.OS.Build.VERSION.SdkInt >= 19)
                footerView.EvaluateJavascript("javascript:document.body.offsetHeight;", callback);
            mIsFooterLoaded = true;

            LoadPushLog();

            if (!mIsOnline) {
                return;
            }

            if(args.CacheRequest != null && args.CacheRequest.Count > 0) {
                UpdateCache(args.CacheRequest);
            }
        }

        /// <summary>
        /// async void, started from OnResume and after each footer load. When online it refreshes
        /// the push log, logging failures by type, and then writes the count of new logs into the
        /// footer through showCounter.
        /// </summary>
        public async void LoadPushLog()
        {
            var appInfo = AppCore.CurrentAppInfo;
            var pushLog = AppCore.PushLogDB;
            if(this.mIsOnline)
            {
                try {
                    await pushLog.RefreshDataAsync(30);
                } catch (AggregateException err) {
                    var ex = err.GetBaseException();
                    TraceLog.Error(TAG, "Exception Getting PushLog data: {0} {1}", ex.GetType().Name, ex.Message);
                } catch (WebException webErr) {
                    TraceLog.Warn(TAG, "{0} while refreshing push log data - {1}", webErr.GetType().Name, webErr.Message);
                } catch (Exception err) {
                    TraceLog.Error(TAG, "Exception Getting PushLog data: {0} {1}", err.GetType().Name, err.Message);
                }
            }

            // footerView is null when the screen was destroyed during the refresh
            if(!mIsFooterLoaded || footerView == null)
                return;
            // With 3 new logs, the script run is showCounter('3'); below API 19 it goes through a
            // javascript: URL, because EvaluateJavascript needs API 19.
            var count = pushLog.GetNewLogs().Count();
            if((int)global::Android.OS.Build.VERSION.SdkInt < 19) {
                footerView.LoadUrl(string.Format("javascript:showCounter('{0}')", count));
            } else {
                footerView.EvaluateJavascript(string.Format("showCounter('{0}')",count), null);
            }
        }

        /// <summary>
        /// The script result is parsed as an integer. A result such as "null" fails TryParse and
        /// leaves 0, which hides the footer just as a real height of 0 does.
        /// </summary>
        public void UpdateFooterHeight(object sender, JSEventArgs args)
        {
            int footerHeight = 0;
            int.TryParse(args.Result, out footerHeight);

            if(footerHeight == 0)
                footerView.Visibility = ViewStates.Gone;
        }
        #endregion

        #region Gesture Logic

        /// <summary>
        /// Move records where a pull starts, but only when the page is scrolled to the top and the
        /// finger is in the top band. Up hides the indicator, reloads if a refresh was armed,
        /// restarts the hide timer and ends the pull. Every event is then passed to the
        /// GestureDetector.
        /// </summary>
        public bool OnTouch (global::Android.Views.View v, MotionEvent e)
        {
            switch(e.Action)
            {
                case MotionEventActions.Move:
                    var eY = e.GetY();
                    // Only the first qualifying Move sets the start point; later Moves keep it
                    // until Up clears it.
                    if (!htmlScrollOffset.HasValue && htmlView.ScrollY == 0 && eY < _pullDownTouchArea)
                    {
                        htmlScrollOffset = eY;
                    }
                    break;
                case MotionEventActions.Up:
                    refreshPullDown.Alpha = 0;
                    if (pleaseRefresh)
                    {
                        webViewClient.HardRefresh = true;
                        htmlView.Reload();
                        pleaseRefresh = false;
                    }
                    QueueHideSettings();
                    htmlScrollOffset = null;
                    break;
            }

            return _gestureDetector.OnTouchEvent(e) || base.OnTouchEvent(e);
        }

        /// <summary>
        /// Positive VelocityY is a downward fling: it shows the settings row and restarts its
        /// timer. An upward fling hides the row and cancels the timer. Slower flings do nothing.
        /// </summary>
        private void OnFlingGesture(object sender, GestureDetector.FlingEventArgs e)
        {
            if(e.VelocityY > _minFlingPixels)
            {
                settingsLayout.Visibility = ViewStates.Visible;
                QueueHideSettings();
            }
            else if (e.VelocityY < -_minFlingPixels)
            {
                settingsLayout.Visibility = ViewStates.Gone;
                CancelHideSettings();
            }
        }

        /// <summary>
        /// Drives the pull indicator from the current Y minus the recorded start. Pulling back
        /// above the start hides the indicator and disarms the refresh.
        /// </summary>
        private void OnScrollGesture(object sender, GestureDetector.ScrollEventArgs e)
        {
            var y = e.E2.GetAxisValue(Axis.Y);

            if (htmlScrollOffset != null)
            {
                // The hide timer is stopped while a pull is in progress; the Up event in OnTouch
                // queues it again.
                CancelHideSettings();
                if (y > htmlScrollOffset.Value)
                {
                    var distance = y - htmlScrollOffset.Value;
                    // Fades in after 10 px: a 60 px pull gives alpha 0.5, and 110 px or more is
                    // fully opaque.
                    refreshPullDown.Alpha = ((distance - 10) / 100);
                    // With _pullLimit at 300 px, a 350 px pull tints the icon blue and arms a
                    // refresh. Rotation and position keep their last values from the branch below.
                    if (distance > _pullLimit)
                    {
                        refreshPullDown.SetColorFilter(Color.Blue, PorterDuff.Mode.SrcIn);
                        pleaseRefresh = true;
                    }
                    else
                    {
                        refreshPullDown.SetColorFilter(Color.Transparent);
                        // With an 80 px threshold, a 200 px pull rotates the icon 120 degrees and
                        // moves it down 200 px.
                        refreshPullDown.Rotation = distance > _pullLimitThreshold ? distance - _pullLimitThreshold : 0;
                        refreshPullDown.TranslationY = distance;
                        pleaseRefresh = false;
                    }
                }
                else
                {
                    refreshPullDown.Alpha = 0;
                    pleaseRefresh = false;
                }
            }
        }
        #endregion

        #region Settings Hide Methods

        /// <summary>
        /// Cancels and disposes the pending hide so its continuation never runs. Monitor locks are
        /// re-entrant, so QueueHideSettings can call this while holding _lock.
        /// </summary>
        private void CancelHideSettings()
        {
            lock (_lock)
            {
                if (_cancelHideSettings != null)
                {
                    _cancelHideSettings.Cancel();
                    _cancelHideSettings.Dispose();
                    _cancelHideSettings = null;
                }
            }
        }

        /// <summary>
        /// Replaces any pending hide with a new one. The token is taken inside the lock so that it
        /// belongs to this call's source.
        /// </summary>
        private void QueueHideSettings()
        {
            System.Threading.CancellationToken cancelToken;
            lock (_lock)
            {
                // After OnDestroy nulls settingsLayout, no new timer is started.
                if (settingsLayout == null)
                {
                    return;
                }

                CancelHideSettings();
                _cancelHideSettings = new System.Threading.CancellationTokenSource();
                cancelToken = _cancelHideSettings.Token;
            }

            // OnlyOnRanToCompletion plus the token means a cancelled delay never hides the row.
            // The continuation may run off the UI thread, so the view change is posted with
            // RunOnUiThread, and settingsLayout is checked again at each step in case the activity
            // was destroyed meanwhile.
            Task.Delay(SETTINGS_HIDE_DELAY_MS, cancelToken).ContinueWith((t) =>
            {
                if (settingsLayout == null)
                {
                    return;
                }

                RunOnUiThread(() =>
                {
                    if (settingsLayout == null)
                    {
                        return;
                    }

                    settingsLayout.Visibility = ViewStates.Gone;
                });
            }, cancelToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current);
        }
        #endregion

        #region Interface / Protected / Private Methods

        /// <summary>
        /// Single entry point for loading into the main WebView, used by push intents and activity
        /// results.
        /// </summary>
        public void LoadUrl(string url)
        {
            htmlView.LoadUrl(url);
        }

        /// <summary>
        /// Returns true only when the push URL was loaded in the main WebView. An "exturl" push is
        /// handed to another app through ACTION_VIEW, logging when none can open it, and returns
        /// false.
        /// </summary>
        private bool HandlePushIntent(Intent intent)
        {
            if(intent == null)
                return false;

            var extras = intent.Extras;
            if(extras == null || extras.IsEmpty)
                return false;

            var url = extras.GetString("url");
            if(string.IsNullOrWhiteSpace(url))
                return false;

            var external = extras.GetBoolean("exturl", false);
            if(external) {
                try {
                    var nextIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
                    this.StartActivity(nextIntent);

                } catch(ActivityNotFoundException) {
                    TraceLog.Warn(TAG, "Unable to open push url: {0} in a another app", url);
                }
                return false;
            }

            LoadUrl(url);
            return true;
        }

        /// <summary>
        /// Must run after mIsOnline is set, because the web client and footer client take it at
        /// creation. It also sets sHomeUrl, which OnCreate loads afterwards.
        /// </summary>
        protected void SetupWebview()
        {
            var appInfo = AppCore.CurrentAppInfo;

            this.htmlView.SetDownloadListener(this);

            htmlView.Settings.JavaScriptEnabled = true;
            htmlView.Settings.SetSupportZoom(appInfo.EnableZoom);
            htmlView.Settings.BuiltInZoomControls = appInfo.EnableZoom;
            htmlView.Settings.DisplayZoomControls = appInfo.EnableZoomUI;
            htmlView.Settings.UseWideViewPort = true;

            // Multiple-window support makes window.open reach CreateNewWindow through the chrome
            // client.
            htmlView.Settings.SetSupportMultipleWindows(true);
            htmlView.Settings.SetAppCacheEnabled(true);
            htmlView.Settings.SetAppCachePath(this.GetDir("js_appcache", FileCreationMode.Private).AbsolutePath);
            htmlView.Settings.DomStorageEnabled = true;
            htmlView.Settings.DatabaseEnabled = true;
            // The WebView database path is only set below API 19.
            if ((int)global::Android.OS.Build.VERSION.SdkInt < 19)
            {
                htmlView.Settings.DatabasePath = this.GetDir("webdb", FileCreationMode.Private).AbsolutePath;
            }

            if(!string.IsNullOrWhiteSpace(appInfo.UserAgent))
                htmlView.Settings.UserAgentString = appInfo.UserAgent;

            var layout = this.FindViewById<FrameLayout>(Resource.Id.webViewContainer);
            // The chrome client is given the WebView container layout.
            chromeClient = new DelegatingWebChromeClient(layout);
            chromeClient.CustomViewShown += CustomViewShown;
            chromeClient.CustomViewHidden += CustomViewHidden;
            chromeClient.OnCreateWindowCallback = CreateNewWindow;

            // setup geo locatoon
            htmlView.Settings.SetGeolocationEnabled(true);
            htmlView.Settings.SetGeolocationDatabasePath(this.GetDir("geolocation", global::Android.Content.FileCreationMode.Private).AbsolutePath);
            chromeClient.GeolocationPermissionsShowPrompt = ShowGeolocationPrompt;
            chromeClient.GeolocationPermissionsHidePrompt = HideGeolocationPrompt;

            htmlView.SetWebChromeClient(chromeClient);
            // Created with the current connectivity, since its ConnectionNeeded event is wired to
            // PageNeedsConnection below.
            webViewClient = new InterceptingWebClient(mIsOnline);

            // Determine if App or Demo
            if(appInfo.Build == AppInfo.BuildType.Demo) {
                // Demo builds always start from a bundled asset page.
                sHomeUrl = "file:///android_asset/Demo/home.html";
            } else {
                var uriMapper = Cache.Instance.Mapper;
                // Determine if there's a verified file already
                var appUri = new System.Uri(appInfo.WebUrl);
                appUri = uriMapper.MapURL(appUri);

                sHomeUrl = appUri.ToString();
            }

            // Only the exact values "landscape" and "portrait" lock orientation; anything else
            // leaves the system default.
            switch(appInfo.Orientation) {
            case "landscape":
                this.RequestedOrientation = ScreenOrientation.Landscape;
                break;
            case "portrait":
                this.RequestedOrientation = ScreenOrientation.Portrait;
                break;
            default:
                break;
            }

            webViewClient.PageStarted += PageStarted;
            webViewClient.PageFinished += PageLoaded;
            webViewClient.ReceivedError += PageError;
            webViewClient.ConnectionNeeded += PageNeedsConnection;
            htmlView.SetWebViewClient(webViewClient);

            // The footer gets its own client, given the activity and the connectivity state known
            // at setup.
            footerWebViewClient = new FooterWebViewClient(this);
            footerWebViewClient.IsConnected = this.mIsOnline;
            footerView.SetWebViewClient(footerWebViewClient);
        }

        /// <summary>
        /// A preview app with an existing splash file on disk uses that file; otherwise the bundled
        /// app info's splash image is read from the APK assets.
        /// </summary>
        private void loadSplash()
        {
            var appInfo = AppCore.CurrentAppInfo;
            var splashImage = appInfo.SplashImgName;

            if(AppCore.IsPreviewApp && !string.IsNullOrWhiteSpace(splashImage) && File.Exists(splashImage))
            {
                var inputImage = this.FindViewById<ImageView>(Resource.Id.SplashCustomImage);
                using(var fstream = File.OpenRead(splashImage))
                    inputImage.SetImageBitmap(BitmapFactory.DecodeStream(fstream));
            }
            else
            {
                // Switches to the bundled app info so its splash name is used for the asset
                // lookup.
                appInfo = AppCore.BundleAppInfo;
                using(Stream bStream = this.Assets.Open(appInfo.SplashImgName))
                {
                    var splashBitmap = BitmapFactory.DecodeStream(bStream);
                    var inputImage = this.FindViewById<ImageView>(Resource.Id.SplashCustomImage);
                    inputImage.SetImageBitmap(splashBitmap);
                }
            }

            var splash = this.FindViewById<ImageView>(Resource.Id.SplashCustomImage);
            splash.Invalidate ();
        }

        /// <summary>
        /// Does nothing while the splash is already showing; it reloads the bitmap because
        /// hideSplash cleared it.
        /// </summary>
        public void showSplash()
        {
            if(showingSplash) {
                return;
            }

            showingSplash = true;
            var splashLayout = this.FindViewById<FrameLayout>(Resource.Id.SplashCustomLayout);
            loadSplash();
            splashLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Clearing the image drawable drops the splash bitmap before the app content is shown.
        /// </summary>
        public void hideSplash()
        {
            if(!showingSplash) {
                return;
            }
            showingSplash = false;

            var container = this.FindViewById<LinearLayout>(Resource.Id.appwrap);
            var splashLayout = this.FindViewById<FrameLayout>(Resource.Id.SplashCustomLayout);
            var inputImage = this.FindViewById<ImageView>(Resource.Id.SplashCustomImage);

            inputImage.SetImageDrawable(null);
            container.Visibility = ViewStates.Visible;
            splashLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Sets the view directly, so it must be called on the UI thread; it returns silently after
        /// OnDestroy.
        /// </summary>
        public void showStatusbar(int resId)
        {
            if(htmlStatus == null)
                return;

            htmlStatus.SetText(resId);
            htmlStatus.Visibility = ViewStates.Visible;
        }

        public void showStatusbar(string sStatus)
        {
            if(htmlStatus == null)
                return;

            htmlStatus.Text = sStatus;
            htmlStatus.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Posts the change to the UI thread and checks the field again there, because OnDestroy
        /// may null it in between.
        /// </summary>
        public void hideStatusbar()
        {
            if(htmlStatus == null)
                return;

            this.RunOnUiThread(() => {
                if(htmlStatus == null)
                    return;
                htmlStatus.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Fragments are added to the dialog container in the main layout.
        /// </summary>
        public void AddFragment(global::Android.App.Fragment frag)
        {
            this.FragmentManager
                .BeginTransaction()
                .Add(Resource.Id.dialogFragContainer, frag)
                .SetTransition(FragmentTransit.FragmentOpen)
                .Commit();
        }

        /// <summary>
        /// Clearing geoFrag when it is the fragment removed lets the next geolocation prompt be
        /// shown.
        /// </summary>
        public void RemoveFragment(global::Android.App.Fragment frag)
        {
            if(frag == this.geoFrag)
                geoFrag = null;

            this.FragmentManager
                .BeginTransaction()
                .Remove(frag)
                .SetTransition(FragmentTransit.FragmentClose)
                .Commit();
        }

        /// <summary>
        /// Hides the splash and the app content while the chrome client shows a custom view, and
        /// restores the content when it is hidden.
        /// </summary>
        protected void CustomViewShown(object client, ViewEventArgs e)
        {
            hideSplash();
            var appLayout = this.FindViewById<LinearLayout>(Resource.Id.appwrap);
            appLayout.Visibility = ViewStates.Gone;
        }

        protected void CustomViewHidden(object client, EventArgs e)
        {
            var appLayout = this.FindViewById<LinearLayout>(Resource.Id.appwrap);
            appLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Answers a new-window request with a fresh WebView passed through the WebViewTransport;
        /// that WebView is not added to any layout here. Returns false when finishing or when the
        /// message carries no transport.
        /// </summary>
        protected bool CreateNewWindow(WebView wv, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            if(this.IsFinishing) {
                return false;
            }

            if(!(resultMsg.Obj is global::Android.Webkit.WebView.WebViewTransport))
            {
                return false;
            }
            var xport = resultMsg.Obj as global::Android.Webkit.WebView.WebViewTransport;
            xport.WebView = new WebView(this);

            resultMsg.SendToTarget();
            return true;
        }

        /// <summary>
        /// Only one prompt at a time: a request while geoFrag exists is logged and dropped.
        /// </summary>
        protected void ShowGeolocationPrompt(DelegatingWebChromeClient client, string origin, global::Android.Webkit.GeolocationPermissions.ICallback callback)
        {
            if(geoFrag != null) {
                TraceLog.Error(TAG, "Geolocation prompt called but fragment still exists... ignoring");
                return;
            }

            geoFrag = GeoLocPromptFragment.NewInstance(origin, callback);
            AddFragment(geoFrag);
        }

        /// <summary>
        /// Removing the fragment also clears geoFrag through RemoveFragment.
        /// </summary>
        protected void HideGeolocationPrompt(DelegatingWebChromeClient client)
        {
            if(geoFrag == null) {
                TraceLog.Warn(TAG, "Hide geolocation prompt called but no fragment exists, ignoring");
                return;
            }

            RemoveFragment(geoFrag);
        }

        /// <summary>
        /// Resets the loading UI and settings row after every page. It does not record the last
        /// error URL or the local offline asset, whose check uses Contains so a query string does
        /// not matter. Otherwise it stores the encoded URL and hands any cache requests to
        /// UpdateCache when online.
        /// </summary>
        protected void PageLoaded(object client, WebViewLoadedEventArgs args)
        {
            hideSplash();
            loadingSpinner.Visibility = ViewStates.Gone;
            settingsLayout.Visibility = ViewStates.Gone;
            refreshPullDown.Alpha = 0;

            webViewClient.HardRefresh = false;

            var assetName = string.Format("file:///android_asset/{0}", GetString(Resource.String.local_file_path));
            if(sLastErrorUrl == args.Url || args.Url.Contains(assetName))
                return;

            var appInfo = AppCore.CurrentAppInfo;
            // Demo pages are never recorded or cached.
            if(appInfo.Build == AppInfo.BuildType.Demo) {
                if(mIsOnline)
                    hideStatusbar();
                return;
            }

            // Encode the Url for future fetching
            sLastWorkingUrl = HttpUtility.UrlEncode(args.Url);

            if(mIsOnline) {
                hideStatusbar();

                if(args.CacheRequest != null && args.CacheRequest.Count > 0) {
                    UpdateCache(args.CacheRequest);
                }
            }
        }

        protected void PageStarted(object client, WebViewPageStartedEventArgs args)
        {
            loadingSpinner.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Every error stops the spinner and records the failing URL. Only connect and host-lookup
        /// errors load the offline asset, carrying the last working URL.
        /// </summary>
        protected void PageError(object client, WebViewErrorEventArgs args)
        {
            TraceLog.Warn(TAG, "Page Error: {0} on {1}", args.Description, args.FailingUrl);

            hideSplash();
            loadingSpinner.Visibility = ViewStates.Gone;
            webViewClient.HardRefresh = false;
            sLastErrorUrl = args.FailingUrl;

            switch(args.ErrorCode)
            {
                case ClientError.Connect:
                case ClientError.HostLookup:
                    var assetName = string.Format("file:///android_asset/{0}", GetString(Resource.String.local_file_path)) + "?url=" + sLastWorkingUrl;
                    // Skipping the redirect when the failing URL is the offline asset itself
                    // avoids reloading it in a loop.
                    if(args.FailingUrl != assetName && !args.FailingUrl.Contains(assetName))
                        htmlView.LoadUrl(assetName);

                    if(!mIsOnline) {
                        showStatusbar(Resource.String.statusbar_offline);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raised by the web client when a page needs connectivity; only logs and shows the offline
        /// status.
        /// </summary>
        protected void PageNeedsConnection(object client, WebViewUrlEventArgs args)
        {
            TraceLog.Info(TAG, "Page: {0} needs connectivity", args.Url);
            showStatusbar(Resource.String.statusbar_offline);
        }

        /// <summary>
        /// Hands downloads to the system DownloadManager. The default user agent is used when the
        /// page supplies none, and completion is shown as a notification.
        /// </summary>
        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(url);
            var request = new DownloadManager.Request(uri);

            if(string.IsNullOrWhiteSpace(userAgent))
                request.AddRequestHeader("User-Agent", AppCore.DefaultUserAgent);
            else
                request.AddRequestHeader("User-Agent", userAgent);

            if(!string.IsNullOrWhiteSpace(mimetype))
                request.SetMimeType(mimetype);

            request.AllowScanningByMediaScanner();
            request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);

            DownloadManager dm = GetSystemService(DownloadService) as DownloadManager;
            dm.Enqueue(request);

            global::Android.Widget.Toast.MakeText(this, "Download started", ToastLength.Short).Show();
        }

        /// <summary>
        /// Called by the connectivity receiver. SetNetworkAvailable updates the page's
        /// navigator.onLine, and only a restored connection hides the status bar here.
        /// </summary>
        public void ConnectivityChanged(bool isAvailable)
        {
            this.mIsOnline = isAvailable;

            if(htmlView != null)
                htmlView.SetNetworkAvailable(isAvailable);

            if(isAvailable)
                hideStatusbar();
        }

        /// <summary>
        /// async void. It waits 500 ms and then applies the cache requests; a false result cancels
        /// the token and stops. If a refresh is armed with no pull in progress, it also queues the
        /// last started page for caching in the background.
        /// </summary>
        public async void UpdateCache(ConcurrentBag<BaseCacheRequest> updates)
        {
            var cancelSource = new System.Threading.CancellationTokenSource();
            await Task.Delay(500);

            if(!await Cache.Instance.UpdateFromRequestAsync(updates, cancelSource.Token)) {
                cancelSource.Cancel();
                return;
            }
            cancelSource.Dispose();

            if(pleaseRefresh && htmlScrollOffset == null)
            {
                var data = new ConcurrentBag<BaseCacheRequest>();
                data.Add(new CacheRequest(webViewClient.LastPageStarted));
                Cache.Instance.UpdateFromRequestAsync(data).DeferToBackground();
            }
        }
        #endregion
    }
}
