/*
 * Event argument types for WebView callbacks: one adds to a URL whether the history update came
 * from a reload, the other carries two Android Message objects, neither of which may be null.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
	public class WebViewUpdateHistoryEventArgs : WebViewUrlEventArgs
	{
		public bool IsReload
		{
			get;
			set;
		}

		/// <summary>
		/// IsReload stays false when this constructor is used.
		/// </summary>
		public WebViewUpdateHistoryEventArgs()
		{
		}
		
		public WebViewUpdateHistoryEventArgs(WebView webview, string url, bool isReload)
			: base(webview, url)
		{
			IsReload = isReload;
		}
	}
	
	public class WebViewFormResubmissionEventArgs : WebViewEventArgs
	{
		public Message DontResend
		{
			get;
			// Only this class or a subclass can replace the messages after construction.
			protected set;
		}

		public Message Resend
		{
			get;
			protected set;
		}
		
		public WebViewFormResubmissionEventArgs (WebView webview, Message dontResend, Message resend)
			: base(webview)
		{
			if (dontResend == null)
			{
				throw new ArgumentNullException("dontResend");
			}
			if (resend == null)
			{
				throw new ArgumentNullException("resend");
			}
			
			DontResend = dontResend;
			Resend = resend;
		}
	}
}
