/*
 * Event argument types for WebView loads: a finished load with its concurrent bag of cache
 * requests, a page start with its favicon, and a failed load with the Android client error,
 * description and failing URL.
 */
using System.Collections.Concurrent;
using Android.Webkit;
using Android.Graphics;
using GaldaLin.TouchApp.Viewer.Android;
namespace GaldaLin.TouchApp.Viewer.Android 
{
	public class WebViewLoadedEventArgs : WebViewUrlEventArgs
	{
		/// <summary>
		/// The bag is kept by reference, so items added to the same bag later are visible through
		/// CacheRequest.
		/// </summary>
		public WebViewLoadedEventArgs(WebView webview, string url, ConcurrentBag<BaseCacheRequest> cacheRequest) : base(webview, url)
		{
			CacheRequest = cacheRequest;
		}

		public ConcurrentBag<BaseCacheRequest> CacheRequest {
			get;
			set;
		} 
	}

	public class WebViewPageStartedEventArgs : WebViewUrlEventArgs
	{
		/// <summary>
		/// Leaves Favicon null until it is set through the property.
		/// </summary>
		public WebViewPageStartedEventArgs() { }

		public WebViewPageStartedEventArgs (WebView webview,  string url, Bitmap favicon) : base(webview, url) {
			Favicon = favicon;
		}

		public Bitmap Favicon {
			get;
			set;
		}
	}

	public class WebViewErrorEventArgs : WebViewEventArgs
	{
		public WebViewErrorEventArgs() { }

		/// <summary>
		/// Only the WebView goes to the base constructor; the error details are stored on this
		/// class.
		/// </summary>
		public WebViewErrorEventArgs(WebView webview,  ClientError errorCode, string description, string failingUrl) : base(webview)
		{
			ErrorCode = errorCode;
			Description = description;
			FailingUrl = failingUrl;
		}

		public ClientError ErrorCode {
			get;
			set;
		}

		public string Description { get; set; }
		public string FailingUrl { get; set; }
	}

}
