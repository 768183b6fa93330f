/*
 * Hosts a page's full-screen (custom) view in the layout given at construction, and hands
 * window-creation and geolocation prompts to delegates that the owner assigns. At most one custom
 * view is held at a time. Its view and callback are stored on show and cleared on hide, and the
 * CustomViewShown and CustomViewHidden events report each change. When no delegate is set, a new
 * window is refused and a geolocation request is denied.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Shows a page's full-screen view in the given layout and hands window and location requests to
    /// the delegates that the activity sets.
    /// </summary>
    public class DelegatingWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// The container that receives the custom view; it is made visible on show but not hidden
        /// again on hide.
        /// </summary>
        readonly FrameLayout _layout;
        /// <summary>
        /// Non-null exactly while a custom view is shown, which is what IsCustomViewShowing
        /// reports.
        /// </summary>
        View _customView;
        ICustomViewCallback _customViewCallback;

        public DelegatingWebChromeClient(FrameLayout layout)
        {
            _layout = layout;
        }

        public event EventHandler<ViewEventArgs> CustomViewShown;
        public event EventHandler CustomViewHidden;

        public Func<WebView, bool, bool, Message, bool> OnCreateWindowCallback { get; set; }
        public Action<DelegatingWebChromeClient, string, GeolocationPermissions.ICallback> GeolocationPermissionsShowPrompt { get; set; }
        public Action<DelegatingWebChromeClient> GeolocationPermissionsHidePrompt { get; set; }

        public bool IsCustomViewShowing
        {
            get { return _customView != null; }
        }

        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            // A second show while one is displayed is rejected by telling the web view at once
            // that the new view is hidden, so the layout never holds two.
            if (_customView != null)
            {
                callback.OnCustomViewHidden();
                return;
            }
            _customView = view;
            _customViewCallback = callback;
            _layout.AddView(view);
            _layout.Visibility = ViewStates.Visible;

            // The event is copied to a local so that an unsubscribe between the null check and the
            // call cannot cause a null call.
            var handler = CustomViewShown;
            if (handler != null) handler(this, new ViewEventArgs { View = view });
        }

        public override void OnHideCustomView()
        {
            // A hide with no shown view, or a repeated hide, does nothing.
            if (_customView == null)
            {
                return;
            }
            _layout.RemoveView(_customView);
            _customView = null;
            // State is cleared before the callback runs, so a hide that the callback itself
            // triggers returns at the check above.
            var callback = _customViewCallback;
            _customViewCallback = null;
            if (callback != null) callback.OnCustomViewHidden();

            var handler = CustomViewHidden;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
        {
            var create = OnCreateWindowCallback;
            // With no callback assigned the answer is false, so no window is created.
            return create != null && create(view, isDialog, isUserGesture, resultMsg);
        }

        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            var show = GeolocationPermissionsShowPrompt;
            if (show == null)
            {
                // With no prompt handler the origin is denied, and the false retain flag means the
                // choice is not remembered.
                callback.Invoke(origin, false, false);
                return;
            }
            show(this, origin, callback);
        }

        public override void OnGeolocationPermissionsHidePrompt()
        {
            var hide = GeolocationPermissionsHidePrompt;
            if (hide != null) hide(this);
        }
    }
}
