using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Net;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// Activity displaying the apps disabled state when disabled by push
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
              LaunchMode = LaunchMode.SingleTask,
              HardwareAccelerated = true)]
	public class DisabledAppActivity : Activity, IConnectivityListener
	{
		private const string TAG = "DisabledApp";

		/// <summary>
		/// Loaded when the app info has no usable disabled URI, and as the fallback when any other
		/// page fails to load.
		/// </summary>
		private const string APK_DISABLED_PAGE = "file:///android_asset/baseFiles/disabled.html";
		private const string PREF_NEXT_INFO_CHECK_KEY = "next_appinfo_check";
		/// <summary>
		/// Throttles UpdateAppInfo to at most one server fetch per hour, whether the fetch succeeds
		/// or fails.
		/// </summary>
		private const double HOURS_PER_INFO_UPDATE = 1; //No point in extending unless app is disabled for a while (it isn't tracked anywhere)

		private WebView webView;
		private InterceptingWebClient webViewClient;
		private bool _isOnline = true;
		private ConnectivityReceiver connReceiver;

		/// <summary>
		/// The starting online state is read once here so the web client and connectivity receiver
		/// begin from the same value.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.DisabledLayout);

			webView = FindViewById<WebView>(Resource.Id.webView);

			var cm = (ConnectivityManager)GetSystemService(ConnectivityService);
			NetworkInfo info = cm.ActiveNetworkInfo;
			//bind the current state and attach the receivers, we don't need to register the network listener
			//since the receivers will fire if the state changes (in fact, they will fire here too, but the
			//state will be the same)
			if (info != null) {
				_isOnline = info.IsConnectedOrConnecting;
			} else {
				_isOnline = false;
			}

			SetupWebview();
			// Needs webViewClient, so this must come after SetupWebview.
			connReceiver = new ConnectivityReceiver(_isOnline, this, webViewClient);

			LoadDisabledPage();
		}

		/// <summary>
		/// Detaches the page handlers so the web client holds no references back to this activity
		/// after destroy.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (webViewClient != null)
			{
				webViewClient.PageFinished -= PageLoaded;
				webViewClient.ReceivedError -= PageError;
				webViewClient = null;
			}
			webView.SetWebViewClient(null);
			connReceiver = null;
			webView = null;
		}

		/// <summary>
		/// Each start can refresh the app info and, if the app is no longer disabled, hand off to
		/// MainActivity. Exceptions are logged here because an async void method has no caller to
		/// catch them.
		/// </summary>
		protected override async void OnStart()
		{
			base.OnStart();
			try
			{
				await UpdateAppInfo(this);
				// Runs only after a successful update, so the check uses the freshest app info.
				CheckIfEnabled();
			}
			catch (Exception ex)
			{
				TraceLog.Error(TAG, "Exception updating AppInfo: {0} - {1}", ex.GetType().Name, ex.Message);
			}
		}

		/// <summary>
		/// Availability is read again because the receiver is not registered while paused and may
		/// have missed changes.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			if (connReceiver != null)
			{
				bool availability = false;
				var cm = (ConnectivityManager)GetSystemService(ConnectivityService);
				NetworkInfo info = cm.ActiveNetworkInfo;
				if (info != null)
				{
					availability = info.IsConnectedOrConnecting;
				}
				connReceiver.SetNetworkAvailability(availability);
				connReceiver.RegisterSelf(this);
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (connReceiver != null)
				connReceiver.UnregisterSelf(this);
		}

		public override void OnBackPressed()
		{
			if (webView != null && webView.CanGoBack())
			{
				webView.GoBack();
			}
			else
			{
				base.OnBackPressed();
			}
		}

		/// <summary>
		/// Opens MainActivity and finishes this one once the app is enabled, so the notice page
		/// does not stay in the back stack.
		/// </summary>
		private void CheckIfEnabled()
		{
			if (!AppCore.IsDisabled)
			{
				var intent = new Intent(this, typeof(MainActivity));
				intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.NoUserAction);
				this.StartActivity(intent);
				Finish();
			}
		}

		/// <summary>
		/// Fetches the playerID and appInfo for the curren Touch App
		/// </summary>
		/// <param name="ctx">The Application context to bind the resources to</param>
		/// <param name="cancelToken">Allows the request to be cancelled mid request</param>
		public static async Task UpdateAppInfo(Context ctx, CancellationToken cancelToken = default(CancellationToken))
		{
			//preview apps should never be updated by this method (the loader activity will handle
			//that), so ignore calls to this method for preview apps entirely
			if (AppCore.IsPreviewApp)
			{
				return;
			}

			if (ctx == null)
			{
				TraceLog.Error(TAG, "UpdateAppInfo called with null context, ignoring");
				return;
			}

			// Checked before the preference is written, so a cancelled call leaves the next check
			// time unchanged.
			cancelToken.ThrowIfCancellationRequested();
			DateTime next_update = PersistentLayer.Instance.GetDateTime(PREF_NEXT_INFO_CHECK_KEY, DateTime.MinValue);
			// With no stored value, DateTime.MinValue makes the first call always fetch.
			if (next_update < DateTime.UtcNow)
			{
				TraceLog.Verbose(TAG, "Updating AppInfo");

				//update the shared preference with the offset this time in advance so a failed
				//request doesn't repeatedly bomb the logs
				next_update = DateTime.UtcNow.AddHours(HOURS_PER_INFO_UPDATE);
				// Committed before the request; otherwise a failing request would be retried on
				// every start.
				PersistentLayer.Instance.Edit().PutDateTime(PREF_NEXT_INFO_CHECK_KEY, next_update).Commit();

				//this will throw an exception if this is the APK
				await AppInfoCache.UpdateAppInfo(cancelToken);
			}
		}

		private void SetupWebview()
		{
			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.UseWideViewPort = true;
			webView.Settings.SetGeolocationEnabled(false);
			webView.Settings.SetSupportZoom(true);
			webView.Settings.BuiltInZoomControls = true;
			webView.Settings.DisplayZoomControls = false;
			webViewClient = new InterceptingWebClient(_isOnline);
			webViewClient.PageFinished += PageLoaded;
			webViewClient.ReceivedError += PageError;
			//This sets it to load inside the same frame instead of the browser

			webView.SetWebViewClient(webViewClient);
			webView.SetNetworkAvailable(_isOnline);
		}

		private void LoadDisabledPage()
		{
			if (webView == null)
				return;

			var app_info = AppCore.CurrentAppInfo;
			// A blank or relative URI falls back to the page bundled in the APK.
			if (string.IsNullOrWhiteSpace(app_info.DisabledUri) || !System.Uri.IsWellFormedUriString(app_info.DisabledUri, UriKind.Absolute))
			{
				LoadAPKDisabledPage();
				return;
			}

			webView.LoadUrl(app_info.DisabledUri);
		}

		private void LoadAPKDisabledPage()
		{
			webView.LoadUrl(APK_DISABLED_PAGE);
		}

		/// <summary>
		/// A failed remote page falls back to the bundled page. If the bundled page also fails,
		/// inline HTML is shown, which ends the chain of retries.
		/// </summary>
		private void PageError(object sender, WebViewErrorEventArgs e)
		{
			//The only page that shouldn't fail at this point is the apk_disabled_page, so just set some hard-coded
			//web data.
			if (e.FailingUrl != APK_DISABLED_PAGE)
			{
				LoadAPKDisabledPage();
				return;
			}

			//API level 11 added support for this with different versions so just use the 0-10
			//method anyway
			webView.LoadData(@"<!DOCTYPE html><html><head><title>ERROR</title></head><body><h2>Disabled</h2>This app has been disabled. Please contact support for more information.<br/>There was an error loading the normal disabled message.</body></html>", "text/html", "utf-8");
		}

		/// <summary>
		/// Cache updates are skipped while offline or when the page load reported nothing to cache.
		/// </summary>
		private async void PageLoaded(object sender, WebViewLoadedEventArgs e)
		{
			if (!_isOnline || e.CacheRequest == null || e.CacheRequest.Count == 0)
				return;

			try
			{
				TraceLog.Verbose(TAG, "Adding/Updating {0} cache entries", e.CacheRequest.Count);
				await Cache.Instance.ExecuteUpdates(e.CacheRequest).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				//no-op
			}
			catch (AggregateException)
			{
				TraceLog.Error(TAG, "Errors occurred updating the cache");
			}
			catch (Exception ex)
			{
				TraceLog.Error(TAG, "Exception updating cache: {0} - {1}", ex.GetType().Name, ex.Message);
			}
		}

		/// <summary>
		/// Called by the connectivity receiver. Keeps the flag that gates cache updates in step
		/// with the WebView's network state.
		/// </summary>
		public void ConnectivityChanged(bool isAvailable)
		{
			_isOnline = isAvailable;
			if (webView != null)
			{
				webView.SetNetworkAvailable(isAvailable);
			}
		}
	}
}
