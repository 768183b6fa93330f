using System;
using System.Collections.Concurrent;
using System.Threading;

using Android.Graphics;
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Hands the web view's page events on as .NET events. Created on the UI thread; events raised
    /// from the web view's loading threads are posted back to it.
    /// </summary>
    public class DelegatingWebViewClient : WebViewClient, IConnectivityListener
    {
        readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public DelegatingWebViewClient(bool online)
        {
            IsOnline = online;
        }

        public event EventHandler<WebViewPageStartedEventArgs> PageStarted;
        public event EventHandler<WebViewLoadedEventArgs> PageFinished;
        public event EventHandler<WebViewErrorEventArgs> ReceivedError;
        public event EventHandler<WebViewUrlEventArgs> ConnectionNeeded;

        /// <summary>
        /// While set, pages come from the network rather than the cache.
        /// </summary>
        public bool HardRefresh { get; set; }
        public System.Uri LastPageStarted { get; private set; }
        protected bool IsOnline { get; set; }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            System.Uri uri;
            if (System.Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                LastPageStarted = uri;
            }
            var handler = PageStarted;
            if (handler != null) handler(this, new WebViewPageStartedEventArgs(view, url, favicon));
        }

        public override void OnPageFinished(WebView view, string url)
        {
            var handler = PageFinished;
            if (handler != null) handler(this, new WebViewLoadedEventArgs(view, url, FinishPage(url)));
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            var handler = ReceivedError;
            if (handler != null) handler(this, new WebViewErrorEventArgs(view, errorCode, description, failingUrl));
        }

        protected void OnConnectionNeeded(WebView view, string url)
        {
            _uiContext.Post(s =>
            {
                var handler = ConnectionNeeded;
                if (handler != null) handler(this, new WebViewUrlEventArgs(view, url));
            }, null);
        }

        /// <summary>
        /// The cache requests that the finished page gave, if any.
        /// </summary>
        protected virtual ConcurrentBag<BaseCacheRequest> FinishPage(string url)
        {
            return null;
        }

        public virtual void ConnectivityChanged(bool isAvailable)
        {
            IsOnline = isAvailable;
        }
    }

    /// <summary>
    /// Serves the page and its files from the cache. Online, what the cache lacks (or anything, on a
    /// hard refresh) goes to the network and is noted as a cache request of the page; offline, what
    /// the cache lacks needs a connection.
    /// </summary>
    public class InterceptingWebClient : DelegatingWebViewClient
    {
        const string TAG = "InterceptingWebClient";
        ConcurrentBag<BaseCacheRequest> _requests = new ConcurrentBag<BaseCacheRequest>();

        public InterceptingWebClient(bool online) : base(online) { }

        protected override ConcurrentBag<BaseCacheRequest> FinishPage(string url)
        {
            return Interlocked.Exchange(ref _requests, new ConcurrentBag<BaseCacheRequest>());
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            System.Uri uri;
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                return null;
            }

            var online = IsOnline;
            if (!(online && HardRefresh))
            {
                var cache = Cache.Instance;
                var fileData = cache.Mapper.MapURLToFileData(uri);
                var stream = fileData == null ? null : cache.GetData(fileData.Path);
                if (stream != null)
                {
                    string encoding;
                    var mime = MIMEUtils.TrimCharEncoding(fileData.ContentType, out encoding);
                    return new WebResourceResponse(mime ?? "text/html", string.IsNullOrWhiteSpace(encoding) ? "utf-8" : encoding.Trim(), stream);
                }
            }

            if (online)
            {
                _requests.Add(new CacheRequest(uri));
            }
            else
            {
                TraceLog.Info(TAG, "Not in the cache while offline: {0}", url);
                OnConnectionNeeded(view, url);
            }
            return null;
        }
    }
}
