// Stand-in for Android.Webkit: a plain browser with no renderer. It drives the app's WebViewClient
// and WebChromeClient as Android does, and fetches pages from the client, the assets or over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1, HostLookup = -2, UnsupportedAuthScheme = -3, Authentication = -4, ProxyAuthentication = -5,
        Connect = -6, Io = -7, Timeout = -8, RedirectLoop = -9, UnsupportedScheme = -10, FailedSslHandshake = -11,
        BadUrl = -12, File = -13, FileNotFound = -14, TooManyRequests = -15,
    }

    public class ConsoleMessage : Java.Lang.Object { }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public static class GeolocationPermissions
    {
        public interface ICallback { void Invoke(string origin, bool allow, bool retain); }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
        public string MimeType { get; }
        public string Encoding { get; }
        public Stream Data { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public string DatabasePath { get; set; }
        public string UserAgentString { get; set; } = DefaultAgent;
        public bool SupportZoom { get; private set; }
        public bool SupportMultipleWindows { get; private set; }
        public bool GeolocationEnabled { get; private set; }
        public void SetSupportZoom(bool on) => SupportZoom = on;
        public void SetSupportMultipleWindows(bool on) => SupportMultipleWindows = on;
        /// <summary>
        /// The app cache switch and its path are ignored here, so nothing is cached, unlike older
        /// Android WebViews, which used them for the HTML5 application cache.
        /// </summary>
        public void SetAppCacheEnabled(bool on) { }
        public void SetAppCachePath(string path) { }
        public void SetGeolocationEnabled(bool on) => GeolocationEnabled = on;
        public void SetGeolocationDatabasePath(string path) { }

        const string DefaultAgent = "Mozilla/5.0 (Linux; Android 5.0; Device) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/37.0.0.0 Mobile Safari/537.36";
        /// <summary>
        /// Returns one fixed agent string whatever the context, unlike Android, which gives the
        /// agent of the device's own WebView.
        /// </summary>
        public static string GetDefaultUserAgent(Context context) => DefaultAgent;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public interface ICustomViewCallback { void OnCustomViewHidden(); }
        public virtual void OnShowCustomView(View view, ICustomViewCallback callback) { }
        public virtual void OnHideCustomView() { }
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg) => false;
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
        public virtual void OnGeolocationPermissionsHidePrompt() { }
    }

    public class WebView : ViewGroup
    {
        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }

        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(20) };

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public string Html { get; private set; } = "";
        public int ScrollY { get; set; }
        public bool NetworkAvailable { get; private set; } = true;
        public WebViewClient Client { get; private set; }
        public WebChromeClient ChromeClient { get; private set; }
        public IDownloadListener DownloadListener { get; private set; }
        public readonly List<string> Scripts = new List<string>();
        public readonly List<string> Requests = new List<string>();
        readonly List<string> _history = new List<string>();
        int _load;

        public void SetWebViewClient(WebViewClient client) => Client = client;
        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;
        public void SetDownloadListener(IDownloadListener listener) => DownloadListener = listener;
        public void SetNetworkAvailable(bool available) => NetworkAvailable = available;
        /// <summary>
        /// ClearCache, Destroy and Dispose do nothing here, so a destroyed view still loads and
        /// shows pages, unlike Android, where a destroyed WebView must not be used again.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) { }
        public void Destroy() { }
        public new void Dispose() { }

        /// <summary>The page's text, without its markup.</summary>
        public string Text => WebUtility.Text(Html);

        public bool CanGoBack() => _history.Count > 1;

        public void GoBack()
        {
            if (!CanGoBack()) return;
            _history.RemoveAt(_history.Count - 1);
            Navigate(_history.Last(), false);
        }

        public void Reload() { if (Url != null) Navigate(Url, false); }

        public void LoadUrl(string url)
        {
            // A javascript: URL is only recorded in Scripts and never run, unlike Android, which
            // runs it in the current page.
            if (url.StartsWith("javascript:")) { Scripts.Add(url.Substring(11)); return; }
            Navigate(url, true);
        }

        /// <summary>A link the user follows: the client may take it over first.</summary>
        public void FollowLink(string url)
        {
            if (Client != null && Client.ShouldOverrideUrlLoading(this, url)) return;
            LoadUrl(url);
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            // The encoding argument is ignored, so base64 data is shown as given, unlike Android,
            // which decodes the data when the encoding is "base64".
            var url = "data:" + mimeType + "," + Uri.EscapeDataString(data);
            var load = ++_load;
            Client?.OnPageStarted(this, url, null);
            Show(load, url, data, false);
        }

        public void EvaluateJavascript(string script, IValueCallback callback)
        {
            Scripts.Add(script);
            if (callback == null) return;
            // No script runs. A script that mentions document.body.offsetHeight gets "100" if the
            // page has text and "0" if it does not, and any other script gets "null". Android
            // instead returns the script's own JSON result.
            var answer = script.Contains("document.body.offsetHeight") ? (Text.Trim().Length > 0 ? "100" : "0") : "null";
            Device.Ui.Enqueue(() => callback.OnReceiveValue(new Java.Lang.String(answer)));
        }

        void Navigate(string url, bool addToHistory)
        {
            var load = ++_load;
            var client = Client;
            Device.Ui.Track(Task.Run(async () =>
            {
                try
                {
                    var (html, mime, disposition) = await Fetch(client, url);
                    if (disposition != null || !(mime.StartsWith("text/html") || mime.StartsWith("text/plain")))
                    {
                        // Not a page: the browser hands it to the download listener and stays where it is.
                        Device.Ui.Run(() => DownloadListener?.OnDownloadStart(url, Settings.UserAgentString, disposition, mime, html.Length));
                        return;
                    }
                    Device.Ui.Run(() => client?.OnPageStarted(this, url, null));
                    foreach (var sub in WebUtility.SubResources(html))
                    {
                        if (!Uri.TryCreate(new Uri(url), sub, out var subUrl)) continue;
                        lock (Requests) Requests.Add(subUrl.AbsoluteUri);
                        // Sub-resources are only offered to the client, and its answers are thrown
                        // away, unlike Android, which fetches and uses each one.
                        client?.ShouldInterceptRequest(this, subUrl.AbsoluteUri)?.Data?.Dispose();
                    }
                    Device.Ui.Run(() => Show(load, url, html, addToHistory));
                }
                catch (WebError error)
                {
                    Device.Ui.Run(() =>
                    {
                        client?.OnPageStarted(this, url, null);
                        client?.OnReceivedError(this, error.Code, error.Message, url);
                        client?.OnPageFinished(this, url);
                    });
                }
            }));
        }

        void Show(int load, string url, string html, bool addToHistory)
        {
            if (load != _load) return;
            Url = url;
            Html = html;
            Title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            if (addToHistory && _history.LastOrDefault() != url) _history.Add(url);
            Client?.OnPageFinished(this, url);
        }

        class WebError : Exception
        {
            public WebError(ClientError code, string message) : base(message) { Code = code; }
            public ClientError Code { get; }
        }

        async Task<(string html, string mime, string disposition)> Fetch(WebViewClient client, string url)
        {
            lock (Requests) Requests.Add(url);
            var answer = client?.ShouldInterceptRequest(this, url);
            if (answer?.Data != null)
                using (var reader = new StreamReader(answer.Data))
                    return (await reader.ReadToEndAsync(), answer.MimeType ?? "text/html", null);

            const string asset = "file:///android_asset/";
            if (url.StartsWith(asset))
            {
                var path = Uri.UnescapeDataString(url.Substring(asset.Length).Split('?', '#')[0]);
                try
                {
                    // Every asset is read as text/html whatever its extension, unlike Android,
                    // which takes the type from the file name.
                    using var reader = new StreamReader(Context.Assets.Open(path));
                    return (await reader.ReadToEndAsync(), "text/html", null);
                }
                catch (Java.IO.IOException) { throw new WebError(ClientError.FileNotFound, "asset not found: " + path); }
            }
            if (!url.StartsWith("http:") && !url.StartsWith("https:"))
                throw new WebError(ClientError.UnsupportedScheme, "unsupported scheme: " + url);
            if (!Device.NetworkAvailable)
                throw new WebError(ClientError.HostLookup, "net::ERR_INTERNET_DISCONNECTED");
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
                using var response = await Http.SendAsync(request);
                var mime = response.Content.Headers.ContentType?.MediaType ?? "text/html";
                var disposition = response.Content.Headers.ContentDisposition?.DispositionType == "attachment"
                    ? response.Content.Headers.ContentDisposition.ToString() : null;
                return (await response.Content.ReadAsStringAsync(), mime, disposition);
            }
            catch (HttpRequestException x) { throw new WebError(ClientError.Connect, x.Message); }
            catch (TaskCanceledException x) { throw new WebError(ClientError.Timeout, x.Message); }
        }
    }

    static class WebUtility
    {
        public static string Text(string html)
        {
            var body = Regex.Match(html, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var text = body.Success ? body.Groups[1].Value : html;
            text = Regex.Replace(text, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", " ");
            return Regex.Replace(System.Net.WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
        }

        public static IEnumerable<string> SubResources(string html) =>
            Regex.Matches(html, "(?:\\ssrc=[\"']([^\"']+)[\"'])|(?:<link[^>]*\\shref=[\"']([^\"']+)[\"'])", RegexOptions.IgnoreCase)
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Distinct().ToList();
    }
}
