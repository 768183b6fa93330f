/*
 * Fetches app info from the web service on background threads and merges the fields used at
 * runtime into the current app info. Preview apps look up by the saved member email and app id.
 * Other apps use the bundled ids, and concurrent callers on that path share one request in flight.
 * UpdateAppInfo chains the fetch into AppCore.SaveAppInfo, so its task completes only when the
 * merged info has been written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using GaldaLin.TouchApp.Viewer.Android.Webservice;
using GaldaLin.TouchApp.Viewer.Utils;

namespace GaldaLin.TouchApp.Viewer
{
	public static class AppInfoCache
	{
		static Task<AppInfo> _getTask = null;
		static readonly object _lock = new object();
		const string TAG = "AppInfoCache";

        /// <summary>
        /// Arguments are checked before any task starts, so blank input throws to the caller
        /// instead of faulting a task. Each call starts its own request.
        /// </summary>
        public static Task<AppInfo> GetAppInfoAsync(string email, string appId)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentNullException("email");
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentNullException("appId");
            }
            return Task.Run(() => GetAppInfoInternal(email, appId));
        }

		public static Task<AppInfo> GetAppInfoAsync()
		{
			lock (_lock)
			{
				// A completed request, including a faulted one, is replaced. Results are shared
				// only while a request is running.
				if (_getTask == null || _getTask.IsCompleted)
				{
					// The ids come from the bundled asset, not from the saved current info.
					var info = AppCore.BundleAppInfo;
					_getTask = Task.Run(() => GetAppInfoInternal(info.MemberId, info.AppId));
				}
				return _getTask;
			}
		}

		/// <summary>
		/// A null service result is passed on as null, and UpdateAppInfo takes that to mean the app
		/// is no longer active.
		/// </summary>
		static AppInfo GetAppInfoInternal(string email, string appId)
		{
			using (var data = new Data())
			{
				data.Url = AppCore.BuildInfoData.WebServiceAddress;
				var ws_info = data.GetAppInfo(email, appId);
                if (ws_info == null)
                {
                    return null;
                }
                return ws_info.ToPortable();
			}
		}

		/// <summary>
		/// Same as the email variant, but calls GetAppInfo2 with member and app ids.
		/// </summary>
		static AppInfo GetAppInfoInternal(int memberId, int appId)
		{
			using (var data = new Data())
			{
				data.Url = AppCore.BuildInfoData.WebServiceAddress;
				var ws_info = data.GetAppInfo2(memberId, appId);
                if (ws_info == null)
                {
                    return null;
                }
                return ws_info.ToPortable();
			}
		}

        public static Task UpdateAppInfo(System.Threading.CancellationToken cancelToken = default(System.Threading.CancellationToken))
        {
            if (cancelToken.IsCancellationRequested)
            {
                return TaskUtil.FromCanceled(cancelToken);
            }

            Task<AppInfo> getTask;
            if (AppCore.IsPreviewApp)
            {
                getTask = GetAppInfoAsync(AppCore.CurrentAppInfo.MemberEmail, AppCore.CurrentAppInfo.AppId.ToString());
            }
            else
            {
                getTask = GetAppInfoAsync();
            }

            // The continuation returns the save task, and Unwrap makes the returned task end with
            // that save. If cancellation comes before the continuation starts, it is skipped and
            // the task is canceled. A fetch failure surfaces through t.Result and is logged and
            // rethrown.
            return getTask.ContinueWith(
                t => {
                    cancelToken.ThrowIfCancellationRequested();
                    try
                    {
                        var wsInfo = t.Result;

                        var curAppInfo = AppCore.CurrentAppInfo.StreamCopy();

                        if (wsInfo == null)
                        {
                            TraceLog.Warn(TAG, "Webservice returned null for AppInfo, assuming App is no longer active");
                            // Preview is turned off along with activity, so a missing app cannot
                            // be previewed either.
                            curAppInfo.IsActive = false;
                            curAppInfo.CanPreview = false;
                        }
                        else
                        {
                            // Only take the values used at runtime (active, zoom)
                            curAppInfo.IsActive = wsInfo.IsActive;
                            curAppInfo.CanPreview = wsInfo.CanPreview;
                            curAppInfo.DisabledUri = wsInfo.DisabledUri;
                            curAppInfo.EnableZoom = wsInfo.EnableZoom;
                            curAppInfo.EnableZoomUI = wsInfo.EnableZoomUI;
                            curAppInfo.Orientation = wsInfo.Orientation;
                            curAppInfo.UserAgent = wsInfo.UserAgent;
                            curAppInfo.FooterBaseUri = wsInfo.FooterBaseUri;
                        }

                        return AppCore.SaveAppInfo(curAppInfo);
                    }
                    catch (Exception x)
                    {
                        TraceLog.Error(TAG, "Exception updating AppInfo - {0}", x.GetType().Name);
                        throw;
                    }
                }, cancelToken).Unwrap();
        }
    }
}
