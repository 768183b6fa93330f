/*
 * Downloads HTTP resources and keeps them in an on-device cache indexed by two URI-keyed maps. One
 * map goes from request URIs to special responses such as Gone markers, and the other from URIs to
 * file records. A BaseCacheRequest subclass builds an HttpWebRequest and turns the reply,
 * including 304 and 4xx error replies, into a CacheResponse that it hands to its own
 * HandleResponseSync. Cache is a lazily created singleton whose maps are seeded from a saved or
 * bundled assets.xml. ExecuteUpdates runs batches of requests in parallel and then writes both
 * maps back to assets.xml. Map references are read and swapped under one lock, while writes of
 * assets.xml are serialized by a second lock.
 */
using Android.App;
using Android.Content;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// Base for one request to one absolute URI; subclasses supply HandleResponseSync, which
    /// receives null when the fetch ended without a usable reply.
    /// </summary>
    public abstract class BaseCacheRequest
    {
        const string TAG = "BaseCacheRequest";
        /// <summary>
        /// Passed to TaskUtil.RetryOnFault by the async path only; GetResponseSync makes a single
        /// attempt.
        /// </summary>
        const int MAX_RETRIES = 3;
        Uri _requestUri;

        static BaseCacheRequest()
        {
            // Revalidate checks a cached copy against the server before it is used; MakeRequest
            // applies this policy to every instance whose own CachePolicy is null.
            DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Revalidate);
        }


        protected BaseCacheRequest(Uri requestUri)
        {
            RequestUri = requestUri;
        }

        /// <summary>
        /// The string must be an absolute URI, otherwise the Uri constructor throws before the
        /// RequestUri setter's own checks run.
        /// </summary>
        protected BaseCacheRequest(string requestUriString) : this(new Uri(requestUriString, UriKind.Absolute))
        { }

        public abstract void HandleResponseSync(CacheResponse response);

		public virtual string UserAgent { get; set;}

		public static HttpRequestCachePolicy DefaultCachePolicy { get; set; }
		/// <summary>
		/// When set, takes precedence over DefaultCachePolicy in MakeRequest.
		/// </summary>
		public virtual HttpRequestCachePolicy CachePolicy { get; set; }

		public virtual Uri RequestUri
		{
			get
			{
				return _requestUri;
			}
			// Rejects null and relative URIs, so the value MakeRequest passes to
			// WebRequest.CreateHttp is always absolute.
			protected set
			{
				if (value == null)
				{
					throw new ArgumentNullException("RequestUri");
				}
				if (!value.IsAbsoluteUri)
				{
					throw new ArgumentOutOfRangeException("RequestUri", value, "Request Uri must be an absolute Uri");
				}
				_requestUri = value;
			}
		}

        public virtual void DoRequestSync()
        {
            // GetResponseSync returns null for network failures and for error statuses other than
            // 304 and 4xx, and that null is still passed to the handler.
            HandleResponseSync(GetResponseSync());
        }

		public virtual Task DoRequestAsync()
		{
			return DoRequestAsync(CancellationToken.None);
		}

        public virtual async Task DoRequestAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CacheResponse response = await GetResponseAsync(cancellationToken).ConfigureAwait(false);
            // The handler runs only after the response has been fetched, and HandleResponseAsync
            // moves that work onto a thread-pool task.
            await HandleResponseAsync(response, cancellationToken).ConfigureAwait(false);
        }


        protected virtual CacheResponse GetResponseSync()
        {
            var req = MakeRequest();
            CacheResponse cr;

            try
            {
                var response = req.GetResponse() as HttpWebResponse;
                cr = new CacheResponse(req.RequestUri, response);
            }
            catch (WebException we)
            {
                var errorResponse = we.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    var status = (int)errorResponse.StatusCode;
                    // A 304 or any 4xx reply is kept so the handler can react to it. For example,
                    // a 404 lies inside 400..499 and is wrapped, while a 503 falls to the else
                    // branch, is disposed and yields null.
                    if (errorResponse.StatusCode == HttpStatusCode.NotModified || (status > 399 && status < 500))
                    {
                        cr = new CacheResponse(req.RequestUri, errorResponse);
                    }
                    else
                    {
                        errorResponse.Dispose();
                        cr = null;
                    }
                }
                else
                {
                    // No HTTP reply at all, as with a name-resolution or connection failure, also
                    // yields null.
                    cr = null;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return cr;
        }

        protected virtual async Task<CacheResponse> GetResponseAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            HttpWebResponse response = null;
            CacheResponse cr;
            try
            {
				// Each call of this factory checks the token first and then builds a fresh
				// HttpWebRequest.
				Func<Task<WebResponse>> getWebResponseTask = () => {
                    cancellationToken.ThrowIfCancellationRequested();
					
					var req = MakeRequest();
					
                    return req.GetResponseAsync();
				};
				// Returns false for 304 and 4xx replies and true for everything else, including
				// exceptions that are not WebExceptions and WebExceptions without a reply; it uses
				// the same status split as the catch block below.
				Func<Exception, Task<bool>> errorTest = (Exception e) => 
				{
					var webEx = e as WebException;
					if (webEx == null)
					{
						return Task.FromResult<bool>(true);
					}
					
					var webResponseEx = webEx.Response as HttpWebResponse;
					if (webResponseEx == null)
					{
						return Task.FromResult<bool>(true);
					}
					
					var status = (int)webResponseEx.StatusCode;
					
					if (webResponseEx.StatusCode == HttpStatusCode.NotModified || (status > 399 && status < 500))
					{
						return Task.FromResult<bool>(false);
					}
					
					return Task.FromResult<bool>(true);
				};
				// The as cast gives null when the reply is not an HttpWebResponse.
				response = await TaskUtil.RetryOnFault<WebResponse>(getWebResponseTask, MAX_RETRIES, errorTest) as HttpWebResponse;

                // Wrapped with this instance's RequestUri, whereas the sync path uses the request
                // object's RequestUri.
                cr = new CacheResponse(RequestUri, response);

            }
            catch (WebException we)
            {
                var errorResponse = we.Response as HttpWebResponse;
                if (errorResponse != null)
                {
                    var status = (int)errorResponse.StatusCode;
                    // Same split as GetResponseSync: 304 and 4xx replies are wrapped, while other
                    // statuses dispose the reply and give null.
                    if (errorResponse.StatusCode == HttpStatusCode.NotModified || (status > 399 && status < 500))
                    {
                        cr = new CacheResponse(RequestUri, errorResponse);
                    }
                    else
                    {
                        errorResponse.Dispose();
                        cr = null;
                    }
                }
                else
                {
                    cr = null;
                }

            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates unchanged instead of turning into a null response.
                throw;
            }
            catch (Exception ex)
            {
                throw;
            }
            

            return cr;
        }
    

        protected virtual HttpWebRequest MakeRequest()
        {
            var req = WebRequest.CreateHttp(RequestUri);

			// User Agent must be set for things to work properly
			if (!string.IsNullOrWhiteSpace(UserAgent)) {
				req.UserAgent = UserAgent;
			} else if (!string.IsNullOrWhiteSpace(AppCore.DefaultUserAgent)) {
				req.UserAgent = AppCore.DefaultUserAgent;
			}

            // A per-instance CachePolicy wins over DefaultCachePolicy; when both are null, the
            // request keeps its own default policy.
            if (CachePolicy != null || DefaultCachePolicy != null)
            {
                req.CachePolicy = CachePolicy ?? DefaultCachePolicy;
            }
            // Gzip and deflate bodies are decompressed automatically, so handlers read the plain
            // content.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            return req;
        }

        /// <summary>
        /// When the token is already set, returns the canceled task from TaskUtil.FromCanceled
        /// without queuing work. Otherwise it runs HandleResponseSync on the thread pool and checks
        /// the token again once the work item starts.
        /// </summary>
        public virtual Task HandleResponseAsync(CacheResponse response, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return TaskUtil.FromCanceled(cancellationToken);
            }

            return Task.Run(() =>
                    {
                    cancellationToken.ThrowIfCancellationRequested();
                    HandleResponseSync(response);
                    }, cancellationToken);
        }

    }

    /// <summary>
    /// Index of cached responses; both maps compare keys with UriComponentComparer.HttpRequestUrl,
    /// so URIs that this comparer treats as equal share one entry.
    /// </summary>
    public class Cache : IRequestResponseFileMapping
    {
		/// <summary>
		/// Subfolder under each host folder that receives the files written by CreateNewCacheFile.
		/// </summary>
		public const string NEW_CACHE_FILE_FOLDER = "new";

        static Cache _Instance = null;
        static readonly object _instanceLock = new object();
        const string CACHE_DIR_NAME = "cache";

        public static string CachePath
        {
            get
            {
                if (_cachePath == null)
                {
                    // Resolved on first use from the app-private directory returned by GetDir,
                    // then reused; Clear deletes and recreates this directory.
                    _cachePath = Application.Context.GetDir(CACHE_DIR_NAME, FileCreationMode.Private).AbsolutePath;
                }
                return _cachePath;
            }
        }
        public static string TempPath
        {
            get
            {
                if (_tempPath == null)
                {
                    // The platform cache directory, which is separate from CachePath; ClearTemp
                    // deletes it.
                    _tempPath = Application.Context.CacheDir.AbsolutePath;
                }
                return _tempPath;
            }
        }
        const string TAG = "Cache";

        static string _cachePath;
        static string _tempPath;


        /// <summary>
        /// Keyed by request URI; CacheRequest stores Gone markers here and removes redirect entries
        /// from it.
        /// </summary>
        private ConcurrentDictionary<Uri, SpecialResponse> _requestResponseMap;
        /// <summary>
        /// Keyed by URI; each file record's Path is relative to CachePath, which is how
        /// CacheRequest deletes the files.
        /// </summary>
        private ConcurrentDictionary<Uri, IFileData> _responseFileMap;

        /// <summary>
        /// Built over the two current maps; ReloadAssetsFile replaces it together with them.
        /// </summary>
        private UrlMapper _mapper;

        /// <summary>
        /// Copies the entries of another mapping, such as a loaded AssetsFile, into new concurrent
        /// maps.
        /// </summary>
        protected Cache(IRequestResponseFileMapping mapping)
            : this(mapping.RequestResponseMap, mapping.ResponseFileMap)
        {
        }

        readonly object _lock = new object();
        readonly object _fileLock = new object();

        /// <summary>
        /// A null map starts empty, and a supplied map is copied, so later changes to the caller's
        /// dictionary do not reach the cache.
        /// </summary>
        protected Cache(IDictionary<Uri, SpecialResponse> reqRespMap = null, IDictionary<Uri, IFileData> respFileMap = null)
        {

            if (reqRespMap == null)
            {
                this._requestResponseMap =
                                    new ConcurrentDictionary<Uri, SpecialResponse>(UriComponentComparer.HttpRequestUrl);
            }
            else
            {
                this._requestResponseMap =
                    new ConcurrentDictionary<Uri, SpecialResponse>(reqRespMap, UriComponentComparer.HttpRequestUrl);
            }

            if (respFileMap == null)
            {
                this._responseFileMap =
                    new ConcurrentDictionary<Uri, IFileData>(UriComponentComparer.HttpRequestUrl);
            }
            else
            {
                this._responseFileMap =
                                        new ConcurrentDictionary<Uri, IFileData>(respFileMap, UriComponentComparer.HttpRequestUrl);
            }

            _mapper = new UrlMapper(_requestResponseMap, _responseFileMap);

        }

        /// <summary>
        /// The lock makes a reader see the references that ReloadAssetsFile last swapped in; it
        /// does not guard operations on the returned map, which is a concurrent dictionary.
        /// </summary>
        public ConcurrentDictionary<Uri, SpecialResponse> RequestResponseMap
        {
            get
            {
                lock (_lock)
                {
                    return _requestResponseMap;
                }
            }
        }

        public ConcurrentDictionary<Uri, IFileData> ResponseFileMap
        {
            get
            {
                lock (_lock)
                {
                    return _responseFileMap;
                }
            }
        }

        public UrlMapper Mapper
        {
            get
            {
                lock (_lock)
                {
                    return _mapper;
                }
            }
        }

        /// <summary>
        /// A record is chosen when it is marked AlwaysUpdate, when it is cacheable but stale, or,
        /// when includeNonCacheable is true, when it is not cacheable; a fresh cacheable record is
        /// always skipped.
        /// </summary>
        public virtual IEnumerable<CacheUpdateRequest> GetNeededCacheUpdates(bool includeNonCacheable = true)
        {
            // The query is deferred, but the time is taken here, so freshness is judged at the
            // moment of the call even if enumeration happens later.
            var now = DateTimeOffset.UtcNow;
            var requests =
                from fd in ResponseFileMap.Values
                let ci = new CacheInfo(fd)
                where fd.AlwaysUpdate || (ci.IsCacheable && ci.IsFreshAtDateTime(now) == false) || (includeNonCacheable && ci.IsCacheable == false)
                select new CacheUpdateRequest(fd);
            return requests;
        }

        /// <summary>
        /// Every file record, fresh or stale, becomes a CacheUpdateRequest.
        /// </summary>
        public virtual IEnumerable<CacheUpdateRequest> GetAllCacheUpdates()
        {
            return from fd in ResponseFileMap.Values
                   select new CacheUpdateRequest(fd);
        }



        public Task ExecuteUpdates(IEnumerable<BaseCacheRequest> requests, IProgress<ProgressStatus> progress = null)
        {
            return ExecuteUpdates(requests, CancellationToken.None, progress);
        }

        /// <summary>
        /// PerformUpdates runs on a thread-pool task, so its blocking waits do not hold up the
        /// caller; a token that is already canceled yields a canceled task without running
        /// anything.
        /// </summary>
        public Task ExecuteUpdates(IEnumerable<BaseCacheRequest> requests, CancellationToken cancellationToken, IProgress<ProgressStatus> progress = null)
        {
            return Task.Run(() => PerformUpdates(requests, cancellationToken, progress), cancellationToken);
        }

        /// <summary>
        /// Runs the requests into the cache; true when all of them went through.
        /// </summary>
        public async Task<bool> UpdateFromRequestAsync(IEnumerable<BaseCacheRequest> requests, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                await ExecuteUpdates(requests, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (Exception x)
            {
                // Any failure, including cancellation and the AggregateException from
                // PerformUpdates, is logged and reported as false rather than thrown.
                TraceLog.Warn(TAG, "Cache update did not complete: {0} - {1}", x.GetType().Name, x.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs every request and collects their failures. It writes assets.xml even when some
        /// requests failed, so successful updates are saved before the combined exception is
        /// thrown.
        /// </summary>
        void PerformUpdates(IEnumerable<BaseCacheRequest> requests, CancellationToken cancellationToken, IProgress<ProgressStatus> progress)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (requests == null)
            {
                throw new ArgumentNullException("requests");
            }

            // it's empty, just return
            if (!requests.Any())
            {
                return;
            }

            // don't wanna enum twice, it could be expensive
            var requestList = (requests as List<BaseCacheRequest>) ?? requests.ToList();

            cancellationToken.ThrowIfCancellationRequested();

            int total = requestList.Count;
            int cur = 0;

            List<AggregateException> taskExceptions = new List<AggregateException>();
			// Up to 100 requests run at once. With the same token, Parallel.ForEach stops starting
			// iterations and throws OperationCanceledException on cancellation, and
			// UpdateAssetsFile below is then not reached.
			ParallelOptions pOptions = new ParallelOptions(){ MaxDegreeOfParallelism = 100, CancellationToken = cancellationToken };
			Parallel.ForEach(requestList, pOptions, request => 
                        { 
							    try
							    {
								    // Wait blocks this worker until the request finishes and wraps
								    // any fault in an AggregateException, which is flattened so
								    // that nested task exceptions sit at one level.
								    request.DoRequestAsync(cancellationToken).Wait();
							    }
							    catch (AggregateException e)
							    {
								    // this should be thread safe, parallel
								    lock(taskExceptions){ taskExceptions.Add(e.Flatten()); }
							    }
						  
							    if (progress != null && !cancellationToken.IsCancellationRequested) 
							    {
								    // Interlocked.Increment gives each finished request a distinct
								    // count. With 3 requests, the reports carry 1, 2 and 3 against
								    // a total of 3, though reports from different threads can
								    // arrive out of order.
								    progress.Report(new ProgressStatus(Interlocked.Increment(ref cur), total));
							    }
                }
            );
            UpdateAssetsFile();
            if (taskExceptions.Count > 0)
            {
                // One exception carries every flattened failure, and callers see it only after
                // assets.xml has been written.
                throw new AggregateException("Errors occurred updating the cache", 
                                             taskExceptions);
            }
            // Cancellation that arrives after the loop has finished still surfaces here, after the
            // assets file has been saved.
            cancellationToken.ThrowIfCancellationRequested();
        }



        public Task<long> GetCacheSizeAsync()
        {            
            // Sums the file lengths under CachePath recursively, so assets.xml and the files in
            // each host's new folder are counted.
            return Task.Run(() =>
                     {
                             return 
                                 Directory.EnumerateFiles(CachePath, "*.*", SearchOption.AllDirectories).Sum(fName => new FileInfo(fName).Length);
                             
                     });
        }

        public string CreateNewCacheFile(Uri uri, Stream data)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentOutOfRangeException("uri", "Uri must be absolute");
            }
            // Only the host part of the URI selects the folder.
            return CreateNewCacheFile(uri.Host, data);
        }

        public string CreateNewCacheFile(string hostName, Stream data)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                throw new ArgumentNullException("hostName");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Host names are lowercased so that differently cased hosts share a folder; for
            // example, host Img.Host gives img.host/new.
            var dirRel = Path.Combine(hostName.ToLowerInvariant(), NEW_CACHE_FILE_FOLDER);
            var dirFull = Path.Combine(CachePath, dirRel);
            Directory.CreateDirectory(dirFull);

            var randomName = AppCore.GetUniqueFileName(dirFull);

            // CreateNew makes this throw instead of overwriting when the chosen name already
            // exists; data is copied from its current position to its end.
            using (var file = new FileStream(Path.Combine(dirFull, randomName), FileMode.CreateNew))
            {
                data.CopyTo(file);
            }

            // The returned path is relative to CachePath, the form that GetFilePath and
            // CreateFilePath accept.
            return Path.Combine(dirRel, randomName);
        }

		/// <summary>
		/// Snapshots both maps under _lock so that the written index reflects a single moment, then
		/// writes the file outside _lock; _fileLock keeps two writers from overlapping on
		/// assets.xml.
		/// </summary>
		public void UpdateAssetsFile()
		{
			lock (_fileLock)
			{
				Dictionary<Uri, IFileData> resp;
				Dictionary<Uri, SpecialResponse> reqRes;
				lock (_lock)
				{
					resp = new Dictionary<Uri, IFileData>(ResponseFileMap);
					reqRes = new Dictionary<Uri, SpecialResponse>(RequestResponseMap);
				}

				var assets = new AssetsFile(reqRes, resp);
				// File.Create truncates any earlier assets.xml.
				using (FileStream outFile = File.Create(Path.Combine(CachePath, "assets.xml")))
				{
					assets.WriteToStream(outFile);
				}
			}
		}

        /// <summary>
        /// Parses the saved index outside the lock, then swaps both maps and the mapper under _lock
        /// so that the three references change in one step.
        /// </summary>
        public void ReloadAssetsFile()
        {

			var assetsPath = GetFilePath("assets.xml");

			if (!File.Exists(assetsPath))
			{
				// A missing index is an error here, unlike in Instance, which falls back to a
				// bundled or empty index.
				throw new InvalidOperationException(
					string.Format("Could not find {0} file in cache to reload assets", 
					              "assets.xml"));
			}

			AssetsFile file;
			using (var stream = File.OpenRead(assetsPath))
            {
                file = AssetsFile.FromStream(stream);
            }

			lock (_lock)
			{
	            _requestResponseMap = 
	                   new ConcurrentDictionary<Uri, SpecialResponse>(file.RequestResponseMap, UriComponentComparer.HttpRequestUrl);
	            _responseFileMap =
	                   new ConcurrentDictionary<Uri, IFileData>(file.ResponseFileMap, UriComponentComparer.HttpRequestUrl);
	            _mapper = new UrlMapper(_requestResponseMap, _responseFileMap);
			}
        }


        #region IRequestResponseFileMapping Members

        /// <summary>
        /// These explicit implementations hand out the same concurrent maps typed as IDictionary,
        /// so one Cache can seed another through the mapping constructor.
        /// </summary>
        IDictionary<Uri, SpecialResponse> IRequestResponseFileMapping.RequestResponseMap
        {
            get { return this.RequestResponseMap; }
        }

        IDictionary<Uri, IFileData> IRequestResponseFileMapping.ResponseFileMap
        {
            get { return this.ResponseFileMap; }
        }

        #endregion

		/// <summary>
		/// Deletes the whole cache directory, assets.xml included, recreates it empty and empties
		/// both maps; the mapper keeps referring to the same maps, which are now empty.
		/// </summary>
		public void Clear()
		{
			lock (_lock)
			{
				TraceLog.Info(TAG, "Clearing main cache files");
				if (Directory.Exists(CachePath))
				{
					Directory.Delete(CachePath, true);
				}
				Directory.CreateDirectory(CachePath);

				RequestResponseMap.Clear();
				ResponseFileMap.Clear();
			}
		}

		/// <summary>
		/// Unlike Clear, this does not recreate the directory and leaves the maps untouched.
		/// </summary>
		public void ClearTemp()
		{
			if (Directory.Exists(TempPath))
			{
				Directory.Delete(TempPath, true);
			}
		}

        #region instance

        public string CreateFilePath(string relPath)
        {
            if (relPath == null)
            {
                throw new ArgumentNullException("relPath");
            }
            // Creates the parent folders of relPath under CachePath, so the returned path can be
            // opened for writing right away.
            var dir = Path.Combine(CachePath, Path.GetDirectoryName(relPath));
            Directory.CreateDirectory(dir);

            return GetFilePath(relPath);
        }

        /// <summary>
        /// Only combines the paths; nothing is checked or created.
        /// </summary>
        public string GetFilePath(string relPath)
        {
            if (relPath == null)
            {
                throw new ArgumentNullException("relPath");
            }
            return Path.Combine(CachePath, relPath);
        }

        /// <summary>
        /// The lazy creation is locked, so only one instance is made. Lookup order is: the saved
        /// assets.xml, then a bundled asset of that name, then an empty index. A read error is
        /// logged and rethrown, and no instance is stored.
        /// </summary>
        public static Cache Instance
        {
            get
            {
                lock (_instanceLock)
                if (_Instance == null)
                {
                    AssetsFile assets = null;
                    var assetsFile = Path.Combine(CachePath, "assets.xml");
					try{
						if (File.Exists(assetsFile))
	                    {
	                        using (var file = File.OpenRead(assetsFile))
	                        {
	                            assets = AssetsFile.FromStream(file);
	                        }
	                    }
	                    else
	                    {
                            var appContext = global::Android.App.Application.Context;
							var assetsList = appContext.Assets.List(string.Empty);
							// Matches any root-level bundled asset whose name contains assets.xml,
							// then opens the asset named exactly assets.xml.
							var isBundled = assetsList.Any(f => f.Contains("assets.xml"));
							if (isBundled) {
								using (var file = appContext.Assets.Open("assets.xml")) 
								{
									assets = AssetsFile.FromStream(file);
								}
							}
							else{
	                       		assets = new AssetsFile();
							}
	                    }
						
					}catch(Exception e){
						TraceLog.Error(TAG, "Error reading assets.xml to create cache");
                        throw;
					}
                    // The loaded index is copied into new concurrent maps by the mapping
                    // constructor.
                    _Instance = new Cache(assets);
                }
                return _Instance;
            }
        }

        public Stream GetData(string path)
        {
            // One leading slash is stripped because Path.Combine would otherwise treat the path as
            // rooted and drop CachePath.
            if(path.StartsWith("/")){
                path = path.Substring(1);
            }
			var fName = Path.Combine(CachePath, path);
			// A cached file takes precedence over a bundled asset at the same path.
			if(File.Exists(fName)){
				return File.OpenRead(fName);
			}
            var appContext = global::Android.App.Application.Context;
            var assetsList = appContext.Assets.List(string.Empty);
            // Only the asset root listing is searched, by substring. The caller must dispose the
            // returned stream, and null means neither source has the path.
            var isBundled = assetsList.Any(f => f.Contains(path));
            if (isBundled) {
                return appContext.Assets.Open(path);
            }
            return null;
        }

        #endregion


    }
}
