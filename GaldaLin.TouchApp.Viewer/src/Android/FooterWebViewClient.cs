/*
 * Drives the footer web view. Its resources go through the caching interception of the base class,
 * which starts online, and every load it is asked to make is taken over. Ordinary links are handed
 * to the main activity to open in the main view. Links that FooterNativeUri recognises are parsed
 * and dispatched by action to an activity, a share, SMS, calendar or camera intent, or a relative
 * browse. IsLoaded turns true once any page finishes, and IsConnected lets the owner read or
 * change the online flag the base class uses.
 */
using System;

using Android.Content;
using Android.Webkit;

using GaldaLin.TouchApp.Footer;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// The footer's client: its pages come through the cache like the main view's; its links open in
    /// the main web view, and its native: links where the app has a place for them.
    /// </summary>
    public class FooterWebViewClient : InterceptingWebClient
    {
        const string TAG = "FooterWebViewClient";
        /// <summary>
        /// The intent action of the system camera capture.
        /// </summary>
        const string ACTION_IMAGE_CAPTURE = "android.media.action.IMAGE_CAPTURE";
        readonly MainActivity _main;

        public FooterWebViewClient(MainActivity main) : base(true)
        {
            _main = main;
        }

        public bool IsLoaded { get; set; }

        public bool IsConnected
        {
            get { return IsOnline; }
            set { IsOnline = value; }
        }

        public override void OnPageFinished(WebView view, string url)
        {
            IsLoaded = true;
            base.OnPageFinished(view, url);
        }

        /// <summary>
        /// Every path returns true, so the footer view itself never navigates away.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (!FooterNativeUri.IsNativeUri(url))
            {
                _main.LoadUrl(url);
                return true;
            }

            var link = FooterNativeUri.Parse(url);
            switch (link.Action)
            {
                case FooterCommands.ACTION_PUSHLOG:
                    _main.StartActivityForResult(new Intent(_main, typeof(PushLogListActivity)), 0);
                    break;
                case FooterCommands.ACTION_BROWSE:
                    // link.Data is resolved against the footer's current URL, so a relative path
                    // becomes a sibling of the footer page. Blank or unresolvable data loads
                    // nothing.
                    System.Uri target;
                    if (!string.IsNullOrWhiteSpace(link.Data) && System.Uri.TryCreate(new System.Uri(view.Url), link.Data, out target))
                    {
                        _main.LoadUrl(target.AbsoluteUri);
                    }
                    break;
                case FooterCommands.ACTION_SHARE:
                    // Missing data is sent as an empty string rather than null; the SMS and
                    // calendar cases do the same.
                    StartOther(new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText, link.Data ?? string.Empty));
                    break;
                case FooterCommands.ACTION_SMS:
                    StartOther(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("sms:")).PutExtra("sms_body", link.Data ?? string.Empty));
                    break;
                case FooterCommands.ACTION_EVENTS:
                    StartOther(new Intent(Intent.ActionInsert).SetType("vnd.android.cursor.item/event").PutExtra("title", link.Data ?? string.Empty));
                    break;
                case FooterCommands.ACTION_CAMERA:
                    var camera = new Intent(ACTION_IMAGE_CAPTURE);
                    // Each query pair of the native link becomes a string extra of the capture
                    // intent.
                    foreach (var pair in link.QueryValues)
                    {
                        camera.PutExtra(pair.Key, pair.Value);
                    }
                    StartOther(camera);
                    break;
                default:
                    TraceLog.Warn(TAG, "Unknown footer action: {0}", url);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Starts another app's activity. When no app handles the intent, the exception is logged
        /// and swallowed, so the footer link simply does nothing.
        /// </summary>
        void StartOther(Intent intent)
        {
            try
            {
                _main.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                TraceLog.Warn(TAG, "No app for footer intent {0}", intent.Action);
            }
        }
    }
}
