/*
 * Event argument types that carry Android web view data (console messages, load progress, script
 * results, URLs) and plain views to event handlers. The progress and URL arguments derive from
 * WebViewEventArgs, so their handlers also receive the originating WebView. Every type has a
 * parameterless constructor and settable properties, so they can be filled in after construction.
 */
namespace GaldaLin.TouchApp.Viewer.Android
{
	using System;
	using global::Android.Webkit;
	using global::Android.Views;

	public class WebConsoleMessageEventArgs : EventArgs 
	{
		public WebConsoleMessageEventArgs() : base()
		{}

		public ConsoleMessage ConsoleMessage { get; set; }
	}
		
	public class WebViewProgressEventArgs : WebViewEventArgs 
	{
		public WebViewProgressEventArgs() : base()
		{}

		/// <summary>
		/// The view goes to the base constructor, and the progress value is stored as given, with
		/// no range check.
		/// </summary>
		public WebViewProgressEventArgs(WebView view, int progress) : 
		base(view)
		{
			NewProgress = progress;
		}

		public int NewProgress { get; set; }
	}


	public class ViewEventArgs : EventArgs 
	{
		public ViewEventArgs() : base()
		{}

		public View View { get; set; }
	}		
	
	public class JSEventArgs : EventArgs 
	{
		public JSEventArgs() : base()
		{}

		/// <summary>
		/// Chains to the parameterless constructor before setting Result.
		/// </summary>
		public JSEventArgs(string result) : this()
		{
			Result = result;
		}

		public string Result { get; set; }
	}
		
	public class WebViewEventArgs : EventArgs 
	{
		public WebViewEventArgs() : base()
		{}

		public WebViewEventArgs(WebView webview) : this()
		{
			WebView = webview;
		}

		public WebView WebView { get; set; }
	}
		
	
	public class WebViewUrlEventArgs : WebViewEventArgs 
	{
		public WebViewUrlEventArgs() : base()
		{}

		/// <summary>
		/// The WebView is set by the base constructor before Url is assigned.
		/// </summary>
		public WebViewUrlEventArgs(WebView webview, string url) : 
		base(webview)
		{
			Url = url;
		}

		public string Url { get; set; }
	}
}
