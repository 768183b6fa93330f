using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using GaldaLin.TouchApp.TaskExtensions;
using GaldaLin.TouchApp.Viewer.Android.Webservice;

namespace GaldaLin.TouchApp.Viewer.Android
{
    class CacheUpdater
    {
        const string TAG = "CacheUpdater";

        public const int BUFFER_SIZE = 8192;
        public const int CONCURRENT_DOWNLOADS = 10;

        public string Email {get; protected set;}
        public string AppId {get; protected set;}
        public CancellationTokenSource CancelTokenSource {get; set;}

        public CacheUpdater(string email, string appId)
        {
            if (string.IsNullOrWhiteSpace(email)) throw new ArgumentNullException("email");
            if (string.IsNullOrWhiteSpace(appId)) throw new ArgumentNullException("appId");
            Email = email;
            AppId = appId;
        }

        /// <summary>
        /// Downloads all files in the app, cancelled through <see cref="CancelTokenSource"/>.
        /// </summary>
        public Task UpdateCache()
        {
            return DownloadAllFilesAsync(CancelTokenSource == null ? CancellationToken.None : CancelTokenSource.Token);
        }

        public Task<ApplicationView> GetAppViewAsync()
        {
            return GetAppViewAsync(CancellationToken.None);
        }

        /// <summary>
        /// Get the latest app detail view.
        /// </summary>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public Task<ApplicationView> GetAppViewAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return TaskUtil.FromCanceled<ApplicationView>(cancellationToken);
            }

            return Task.Run(() =>
                {
                    using (var data = new GaldaLin.TouchApp.Viewer.Android.Webservice.Data())
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        return data.InfoObj(Email, AppId);
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Get the latest list of file logs for this app.
        /// </summary>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public Task<FileLog[]> GetFileLogsAsync()
        {
            return GetFileLogsAsync(CancellationToken.None);
        }

        /// <summary>
        /// Get the latest list of file logs for this app.
        /// </summary>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public Task<FileLog[]> GetFileLogsAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return TaskUtil.FromCanceled<FileLog[]>(cancellationToken);
            }

            return Task.Run(() =>
                {
                    using (var data = new GaldaLin.TouchApp.Viewer.Android.Webservice.Data())
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        return data.ResourceList(Email, AppId);
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Download all files in the app.
        /// </summary>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public Task DownloadAllFilesAsync()
        {
            return DownloadAllFilesAsync(null, CancellationToken.None);
        }

        /// <summary>
        /// Download all files in the app.
        /// </summary>
        /// <param name="progress">
        /// The progress handler.
        /// </param>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public Task DownloadAllFilesAsync(IProgress<Tuple<int, int>> progress)
        {
            return DownloadAllFilesAsync(progress, CancellationToken.None);
        }

        /// <summary>
        /// Download all files in the app.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public Task DownloadAllFilesAsync(CancellationToken cancellationToken)
        {
            return DownloadAllFilesAsync(null, cancellationToken);
        }

        /// <summary>
        /// Download all files in the app.
        /// </summary>
        /// <param name="progress">
        /// The progress handler.
        /// </param>
        /// <param name="cancelToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The asynchronous task.
        /// </returns>
        public async Task DownloadAllFilesAsync(IProgress<Tuple<int, int>> progress, CancellationToken cancelToken)
        {

            // Get the latest list of files for this application
            cancelToken.ThrowIfCancellationRequested();
            // The caller's token is not passed here, so the file list request itself cannot be
            // cancelled once started; cancellation is only checked before and after it.
            var fileLogs = await GetFileLogsAsync().ConfigureAwait(false);
            // A null or empty list returns without clearing anything, so the existing cache stays
            // as it is.
            if (fileLogs == null || fileLogs.Length == 0)
            {
                return;
            }

            // Purge the temp folder in prep for the new files
            cancelToken.ThrowIfCancellationRequested();
            // The temp folder is cleared before downloading so leftovers from an earlier aborted
            // run are not mixed in with the new files.
            Cache.Instance.ClearTemp();

            // Download all the latest files.
            // Errors that cannot be resolved should trigger a cancellation of the other downloads
            // so the app doesn't get a mix of new and old files.
            DownloadedFile[] downloadedFiles;
            // A linked source is only needed when the caller's token can be cancelled; otherwise a
            // standalone source still lets one failed download cancel the others.
            using (var errorCancelSource = cancelToken.CanBeCanceled ?
                                   CancellationTokenSource.CreateLinkedTokenSource(cancelToken) :
                                   new CancellationTokenSource())
            {
                // Hook up the progress action
                Action progressAction = null;
                if (progress != null)
                {
                    progress.Report(new Tuple<int, int>(0, fileLogs.Length));
                    int numDownloads = fileLogs.Length;
                    int curDownloaded = 0;
                    // Interlocked.Increment is needed because downloads complete concurrently;
                    // with 4 files the reports run (0,4) first, then (1,4) up to (4,4) in
                    // completion order, not file order.
                    progressAction = () => progress.Report(new Tuple<int, int>(Interlocked.Increment(ref curDownloaded), numDownloads));
                }

                // ToList forces every download to start now; a lazy Select would start them only
                // when enumerated.
                var downloadTasks = fileLogs.Select(f =>
                    DownloadFileLogAsync(f, errorCancelSource.Token)
                    .PassThru(errorCancelSource.Token, progressAction, null, errorCancelSource.Cancel)).ToList();
                // Each download cancels errorCancelSource when it fails, so the first failure
                // stops the rest; this await then throws (faulted or cancelled) and the cache is
                // left untouched, so the app never gets a mix of new and old files.
                downloadedFiles = await downloadTasks.WhenAllOrFirstException(errorCancelSource.Token).ConfigureAwait(false);
            }

            // If cancellation was requested after some downloads were complete,
            // then bail out, keeping the old files.
            cancelToken.ThrowIfCancellationRequested();

            // Purge the old files and move the new files to the cache
            Cache.Instance.Clear();
            // The old cache has already been cleared, so a MoveToCache that returns false leaves
            // that file missing from the cache.
            foreach (var f in downloadedFiles)
            {
                f.MoveToCache();
            }

            // Reload the assets file in the cache in memory
            Cache.Instance.ReloadAssetsFile();

        }

        /// <summary>
        /// Download a file.
        /// </summary>
        /// <param name="log">
        /// The file log.
        /// </param>
        /// <returns>
        /// The downloaded file.
        /// </returns>
        Task<DownloadedFile> DownloadFileLogAsync(FileLog log)
        {
            if (log == null) throw new ArgumentNullException("log");
            return DownloadFileLogAsync(log, CancellationToken.None);
        }

        /// <summary>
        /// Download a file.
        /// </summary>
        /// <param name="log">
        /// The file log.
        /// </param>
        /// <returns>
        /// The downloaded file.
        /// </returns>
        async Task<DownloadedFile> DownloadFileLogAsync(FileLog log, CancellationToken cancelToken)
        {
            if (log == null) throw new ArgumentNullException("log");
            cancelToken.ThrowIfCancellationRequested();

            var url = Uri.EscapeUriString(log.FileUrl);
            if (!url.StartsWith("http"))
            {
                url = "http://" + url;
            }

            HttpWebResponse res = null;
            const int MaxTries = 3;
            // Up to 3 attempts per file, with a 500 ms pause between attempts but none after the
            // last; the loop exits early on the first response.
            for (int i = 0; i < MaxTries; ++i)
            {
                HttpWebRequest req = WebRequest.CreateHttp(url);

                try
                {
                    res = (await req.GetResponseAsync().ConfigureAwait(false)) as HttpWebResponse;
                    break;
                }
                catch (AggregateException e)
                {
                    // Handle rethrows a new AggregateException if any inner exception is not
                    // retryable; if all are retryable the loop tries again.
                    e.Flatten().Handle(HandleWebException);
                }
                catch (WebException e)
                {
                    if (!HandleWebException(e))
                    {
                        // non-recoverable error, just rethrow
                        throw;
                    }
                }
                catch (Exception e)
                {
                    TraceLog.Error(TAG, "Exception getting file at URL: {0} ({1} - {2})", url, e.GetType().Name, e.Message);
                    throw;
                }

                // Checked after each failed attempt so a cancelled batch stops retrying without
                // waiting for the delay.
                cancelToken.ThrowIfCancellationRequested();

                // If the last try didn't complete, sleep before retrying
                if (i + 1 < MaxTries)
                {
                    await Task.Delay(500, cancelToken);
                }
            }

            if (cancelToken.IsCancellationRequested) res?.Dispose();
            cancelToken.ThrowIfCancellationRequested();

            // res is still null only when every attempt failed with a retryable error.
            if (res == null)
            {
                throw new WebException(string.Format("No valid response from url: {0} after {1} tries", url, MaxTries), WebExceptionStatus.ReceiveFailure);
            }

            // Only 200 is accepted; any other success code such as 204 is treated as a failure for
            // this file.
            if (res.StatusCode != HttpStatusCode.OK)
            {
                res.Dispose();
                throw new WebException("Non-200 status code from server for: " + url, null, WebExceptionStatus.ReceiveFailure, res);
            }

            try
            {
                using (var stream = res.GetResponseStream())
                {
                    // The response stream is written to a temp file, not straight into the cache,
                    // so a failure partway leaves the current cache intact.
                    var tempFile = await TempCacheFile.CreateAsync(stream, false).ConfigureAwait(false);
                    return new DownloadedFile(tempFile, log.DestinationUrl);
                }
            }
            catch (Exception e)
            {
                TraceLog.Error(TAG, "Could not write file: {0} - {1} - {2}", log.DestinationUrl, e.GetType().Name, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Handles a web exception by returning whether or not to retry the request.
        /// </summary>
        /// <param name="e">
        /// The exception.
        /// </param>
        /// <returns>
        /// true to retry getting the file.
        /// </returns>
        bool HandleWebException(Exception e)
        {
            var webException = e as WebException;
            if (webException == null)
            {
                return false;
            }

            var response = webException.Response as HttpWebResponse;
            if (response != null)
            {
                var status = (int)response.StatusCode;
                // Statuses from 300 to 499 (redirects and client errors) are treated as permanent;
                // 5xx and errors without a response are retried.
                if (status > 299 && status < 500)
                {
                    TraceLog.Error(TAG, "{0} {1} response for {2} not retrying",
                                   status, response.StatusCode, response.ResponseUri);
                    // non-recoverable error, don't retry
                    return false;
                }
            }

            // Reaching here means either no HTTP response at all or a status outside 300 to 499,
            // both treated as transient.
            return true;
        }

        /// <summary>
        /// Pairs a downloaded temp file with its relative destination in the cache; TempFile is set
        /// to null once the file has been moved or discarded, so later calls do nothing.
        /// </summary>
        class DownloadedFile
        {
            public TempCacheFile TempFile{get;private set;}
            public string DestPath{get;set;}

            public DownloadedFile(TempCacheFile tempFile, string destPath)
            {
                if (tempFile == null) throw new ArgumentNullException("tempFile");
                if (string.IsNullOrWhiteSpace(destPath)) throw new ArgumentNullException("destPath");

                TempFile = tempFile;
                DestPath = destPath;
            }

            public bool MoveToCache()
            {
                if (TempFile == null)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(TempFile.FilePath) || !File.Exists(TempFile.FilePath))
                {
                    TempFile = null;
                    return false;
                }

                // A destination containing a ".." segment could resolve outside the cache folder,
                // so the file is deleted instead of moved.
                if (HasParentSegment(DestPath))
                {
                    TraceLog.Error(TAG, "Destination path leaves the cache folder: {0}", DestPath);
                    TempFile.DeleteFile();
                    TempFile = null;
                    return false;
                }

                var destPath = Cache.Instance.CreateFilePath(DestPath);
                // An existing file at the destination is kept and the new copy deleted; File.Move
                // would throw if the target already existed.
                if (File.Exists(destPath))
                {
                    TempFile.DeleteFile();
                    TempFile = null;
                    return false;
                }

                File.Move(TempFile.FilePath, destPath);

                TempFile = null;
                return true;
            }

            static bool HasParentSegment(string path)
            {
                // Splits on both slash kinds so "a\\..\\b" and "a/../b" are both caught; Trim
                // makes " .. " count as well.
                return path.Split('/', '\\').Any(s => s.Trim() == "..");
            }

            public void DeleteTempFile()
            {
                if      (TempFile != null)
                {
                    TempFile.DeleteFile();
                }
                TempFile = null;
            }
        }
    }
}
