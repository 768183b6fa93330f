// Stand-in for Android.App: activities and their back stack, dialogs, fragments, notifications,
// pending intents and the download manager, as far as the viewer calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool HardwareAccelerated { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Type ParentActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public abstract class Service : Context { }

    public class Activity : Context
    {
        internal int RequestCode = -1;
        internal Activity Caller;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Destroyed, Created;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public View ContentView { get; private set; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public FragmentManager FragmentManager { get; }
        public ViewTreeObserver Observer { get; } = new ViewTreeObserver();

        public Activity() { FragmentManager = new FragmentManager(this); }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        bool _started, _resumed;
        internal void Start() { if (_started) return; _started = true; OnStart(); }
        /// <summary>An activity still waiting in the back stack is created first; one that finishes in OnCreate is not started.</summary>
        internal void Resume()
        {
            if (_resumed) return;
            if (!Created) { Created = true; OnCreate(null); if (IsFinishing) return; }
            Start(); _resumed = true; OnResume();
        }
        internal void Pause() { if (!_resumed) return; _resumed = false; OnPause(); }
        internal void Stop() { Pause(); if (!_started) return; _started = false; OnStop(); }
        internal void Destroy() { if (Destroyed) return; Stop(); Destroyed = true; if (Created) OnDestroy(); }
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void ActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        public void SetContentView(int layoutResId)
        {
            ContentView = LayoutInflater.Inflate(layoutResId, null, false);
            ContentView.Owner = this;
        }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public override void StartActivity(Intent intent) => ActivityManager.Start(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityManager.Start(intent, this, requestCode);

        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Device.Ui.Enqueue(() => ActivityManager.Remove(this));
        }

        public void RunOnUiThread(Action action)
        {
            if (Device.Ui.IsCurrent) action();
            else Device.Ui.Enqueue(action);
        }
    }

    /// <summary>The back stack of one task, with Android's order of lifecycle calls.</summary>
    public static class ActivityManager
    {
        static readonly List<Activity> _stack = new List<Activity>();
        public static IReadOnlyList<Activity> Stack => _stack;
        public static Activity Top => _stack.LastOrDefault(a => !a.IsFinishing) ?? _stack.LastOrDefault();

        /// <summary>Starts an activity; one that is not <paramref name="create"/>d waits in the stack until the user comes back to it.</summary>
        public static void Start(Intent intent, Activity caller, int requestCode, bool create = true)
        {
            if (intent.Component == null)
            {
                // An intent for another app (view a link, share, send): recorded and shown, not performed.
                lock (Device.SentToOtherApps) Device.SentToOtherApps.Add(intent);
                return;
            }
            Device.Ui.Enqueue(() => Launch(intent, caller, requestCode, create));
        }

        static void Launch(Intent intent, Activity caller, int requestCode, bool create)
        {
            var mode = intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var flags = intent.Flags;
            if (flags.HasFlag(ActivityFlags.ClearTask) && flags.HasFlag(ActivityFlags.NewTask))
            {
                var old = _stack.ToList();
                Push(intent, caller, requestCode, create);
                foreach (var a in old) Close(a);
                return;
            }
            var existing = _stack.LastOrDefault(a => a.GetType() == intent.Component && !a.IsFinishing);
            bool reuse = existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance
                || flags.HasFlag(ActivityFlags.ClearTop) || (mode == LaunchMode.SingleTop && existing == Top));
            if (!reuse)
            {
                Push(intent, caller, requestCode, create);
                return;
            }
            var above = _stack.Skip(_stack.IndexOf(existing) + 1).ToList();
            foreach (var a in above) { a.Pause(); }
            existing.Intent = intent;
            if (existing.Created) existing.NewIntent(intent);
            if (above.Count > 0 && create) existing.Resume();
            foreach (var a in above) Close(a);
            Device.Ui.Enqueue(Layout);
        }

        static void Push(Intent intent, Activity caller, int requestCode, bool create)
        {
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? caller : null;
            activity.RequestCode = requestCode;
            previous?.Pause();
            _stack.Add(activity);
            if (create) activity.Resume();
            if (previous != null && !previous.IsFinishing) previous.Stop();
            Device.Ui.Enqueue(Layout);
        }

        static void Close(Activity a)
        {
            a.Destroy();
            _stack.Remove(a);
        }

        internal static void Remove(Activity activity)
        {
            if (!_stack.Contains(activity)) return;
            bool wasTop = _stack.Last() == activity;
            if (wasTop) activity.Pause();
            _stack.Remove(activity);
            if (activity.Caller != null && _stack.Contains(activity.Caller))
                activity.Caller.ActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            var top = _stack.LastOrDefault();
            if (wasTop && top != null && !top.IsFinishing) top.Resume();
            activity.Destroy();
            Device.Ui.Enqueue(Layout);
        }

        /// <summary>After a change of screen, the views are laid out and the tree observers told.</summary>
        static void Layout()
        {
            var top = Top;
            top?.Observer.RaiseGlobalLayout();
        }
    }

    public class DialogClickEventArgs : EventArgs { }

    public class AlertDialog
    {
        public class Builder
        {
            readonly Context _context;
            string _title, _message;
            EventHandler<DialogClickEventArgs> _yes, _no;
            public Builder(Context context) { _context = context; }
            public Builder SetTitle(string title) { _title = title; return this; }
            public Builder SetMessage(string message) { _message = message; return this; }
            /// <summary>
            /// The cancelable flag is ignored in this stub. On Android, false stops the back key
            /// and outside taps from dismissing the dialog.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;
            /// <summary>
            /// Only the handler is kept and the text id is dropped, for both buttons. Android
            /// labels each button with that string.
            /// </summary>
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { _yes = handler; return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { _no = handler; return this; }
            /// <summary>
            /// Show returns nothing here and takes the device's single dialog slot, replacing any
            /// dialog already in it. Android's Show returns the new AlertDialog and leaves other
            /// dialogs open.
            /// </summary>
            public void Show()
            {
                Device.Dialog = new Host.Dialog
                {
                    Title = _title, Message = _message,
                    Positive = _yes == null ? null : () => _yes(this, new DialogClickEventArgs()),
                    Negative = _no == null ? null : () => _no(this, new DialogClickEventArgs()),
                };
            }
        }
    }

    public class ProgressDialog
    {
        readonly Host.Dialog _shown;
        public ProgressDialog(Context context)
        {
            _shown = new Host.Dialog { Progress = () => Progress.ToString(), Negative = () => CancelEvent?.Invoke(this, EventArgs.Empty) };
        }
        public event EventHandler CancelEvent;
        public int Progress { get; set; }
        public void SetMessage(string message) => _shown.Message = message;
        /// <summary>
        /// Ignored in this stub. On Android, false stops the back key from cancelling the dialog.
        /// </summary>
        public void SetCancelable(bool cancelable) { }
        public void Show() => Device.Dialog = _shown;
        public void Dismiss() { if (Device.Dialog == _shown) Device.Dialog = null; }
    }

    public enum FragmentTransit { FragmentOpen = 4097, FragmentClose = 8194 }

    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public Activity Activity { get; internal set; }
        internal View View;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public string GetString(int resId, params object[] args) => Activity.GetString(resId, args);
    }

    public class FragmentManager
    {
        readonly Activity _activity;
        internal FragmentManager(Activity activity) { _activity = activity; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(_activity);
    }

    public class FragmentTransaction
    {
        readonly Activity _activity;
        readonly List<Action> _steps = new List<Action>();
        internal FragmentTransaction(Activity activity) { _activity = activity; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            _steps.Add(() =>
            {
                var container = _activity.FindViewById<ViewGroup>(containerViewId);
                fragment.Activity = _activity;
                fragment.OnCreate(null);
                fragment.View = fragment.OnCreateView(_activity.LayoutInflater, container, null);
                if (fragment.View != null) container.AddView(fragment.View);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _steps.Add(() => fragment.View?.Parent?.RemoveView(fragment.View));
            return this;
        }

        /// <summary>
        /// The transition is ignored here, while Android animates the fragment change with it.
        /// </summary>
        public FragmentTransaction SetTransition(FragmentTransit transit) => this;
        public int Commit()
        {
            Device.Ui.Enqueue(() => _steps.ForEach(s => s()));
            // Always 0 in this stub. Android returns a negative number unless the transaction was
            // added to the back stack.
            return 0;
        }
    }

    public enum NotificationDefaults { Sound = 1 }

    public class Notification
    {
        public string Title, Text, Ticker;
        public bool AutoCancel;
        public PendingIntent ContentIntent;
        public InboxStyle Style;

        public class Builder
        {
            readonly Notification _n = new Notification();
            public Builder(Context context) { }
            /// <summary>
            /// The icons here, and the defaults such as sound at SetDefaults, are dropped. Android
            /// shows the icons and plays the default sound.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetTicker(string ticker) { _n.Ticker = ticker; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetStyle(InboxStyle style) { _n.Style = style; return this; }
            public Notification Build() => _n;
        }

        public class InboxStyle
        {
            public string BigContentTitle;
            public readonly List<string> Lines = new List<string>();
            public InboxStyle SetBigContentTitle(string title) { BigContentTitle = title; return this; }
            public InboxStyle AddLine(string line) { Lines.Add(line); return this; }
        }
    }

    public class NotificationManager
    {
        public void Notify(int id, Notification notification)
        {
            lock (Device.Notifications)
            {
                Device.Notifications.RemoveAll(n => n.Id == id);
                Device.Notifications.Add(new ShownNotification { Id = id, Notification = notification });
            }
        }

        public void CancelAll()
        {
            lock (Device.Notifications) Device.Notifications.Clear();
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000 }

    public class PendingIntent
    {
        readonly Intent[] _intents;
        PendingIntent(Intent[] intents) { _intents = intents; }
        /// <summary>
        /// The request code and flags are ignored, so each call gives a new object. On Android,
        /// UpdateCurrent or CancelCurrent act on an existing matching pending intent, and the
        /// request code tells otherwise equal ones apart.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(new[] { intent });
        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) => new PendingIntent(intents);
        public void Send()
        {
            // Only the top activity is created now; each one below it when the user comes back to it.
            for (int i = 0; i < _intents.Length; i++) ActivityManager.Start(_intents[i], null, -1, i == _intents.Length - 1);
        }
    }

    public class TaskStackBuilder
    {
        readonly List<Intent> _intents = new List<Intent>();
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        /// <summary>The intent, after the chain of its activity's [Activity(ParentActivity)] parents.</summary>
        public TaskStackBuilder AddNextIntentWithParentStack(Intent intent)
        {
            var chain = new List<Intent> { intent };
            for (var parent = intent.Component?.GetCustomAttribute<ActivityAttribute>()?.ParentActivity; parent != null;
                 parent = parent.GetCustomAttribute<ActivityAttribute>()?.ParentActivity)
                chain.Insert(0, new Intent(Device.Context, parent));
            _intents.AddRange(chain);
            return this;
        }

        public Intent[] GetIntents() => _intents.ToArray();
    }

    public enum DownloadVisibility { VisibleNotifyCompleted = 1 }

    /// <summary>Downloads a file into &lt;data&gt;/Download, with the request's headers.</summary>
    public class DownloadManager
    {
        public class Request
        {
            internal readonly Android.Net.Uri Uri;
            internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
            internal string MimeType;
            public Request(Android.Net.Uri uri) { Uri = uri; }
            public Request AddRequestHeader(string name, string value) { Headers[name] = value; return this; }
            public Request SetMimeType(string mimeType) { MimeType = mimeType; return this; }
            /// <summary>
            /// This and SetNotificationVisibility do nothing here. On Android,
            /// VisibleNotifyCompleted shows a notification during and after the download.
            /// </summary>
            public void AllowScanningByMediaScanner() { }
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
        }

        static long _next;

        /// <summary>
        /// This stub does not check the HTTP status, so an error response is saved like any file.
        /// It also broadcasts no completion intent and only writes the log, unlike Android's
        /// DownloadManager.
        /// </summary>
        public long Enqueue(Request request)
        {
            var id = ++_next;
            Device.Log($"download {id}: {request.Uri} ({request.MimeType}; User-Agent {request.Headers.GetValueOrDefault("User-Agent")})");
            Device.Ui.Track(Task.Run(async () =>
            {
                using var client = new HttpClient();
                var message = new HttpRequestMessage(HttpMethod.Get, request.Uri.ToString());
                foreach (var (name, value) in request.Headers) message.Headers.TryAddWithoutValidation(name, value);
                using var response = await client.SendAsync(message);
                var fileName = response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName
                               ?? Path.GetFileName(new Uri(request.Uri.ToString()).LocalPath);
                var folder = Path.Combine(Device.DataDirectory, "Download");
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, fileName.Trim('"'));
                await File.WriteAllBytesAsync(path, await response.Content.ReadAsByteArrayAsync());
                Device.Log($"download {id} complete: {path}");
            }));
            return id;
        }
    }
}
