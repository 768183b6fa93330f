// Stand-in for the Android launcher, screen and user: boots the device around the viewer, runs a
// user's commands on it and prints what the screen shows. Tests drive it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace GaldaLin.TouchApp.Device
{
    public class Session
    {
        const string GcmMessage = "com.google.android.c2dm.intent.RECEIVE";
        int _toasts, _events, _sent, _hub;

        public Session(string dataDir, IEnumerable<string> assetDirs = null)
        {
            Android.Host.Device.Boot(Assembly.Load("GaldaLin.TouchApp.Viewer"), dataDir, assetDirs);
        }

        public string Launch()
        {
            Android.Host.Device.Launch();
            Settle();
            return Screen();
        }

        public static void Settle() => Android.Host.Device.Ui.Settle();

        public static Activity Top => Android.Host.Device.Top;

        /// <summary>The view with this id name on the top screen.</summary>
        public T Find<T>(string idName) where T : View
        {
            var id = Android.Content.Res.Resources.Instance.IdOf(idName);
            T found = null;
            Android.Host.Device.Ui.Run(() => found = Top?.FindViewById<T>(id));
            return found ?? throw new ArgumentException($"No {typeof(T).Name} '{idName}' on {Top?.GetType().Name}");
        }

        WebView MainWebView()
        {
            WebView view = null;
            Android.Host.Device.Ui.Run(() => view = Top?.ContentView?.Tree().OfType<WebView>().FirstOrDefault(w => w.ChromeClient != null)
                                                   ?? Top?.ContentView?.Tree().OfType<WebView>().FirstOrDefault());
            return view ?? throw new ArgumentException("No web view on " + Top?.GetType().Name);
        }

        /// <summary>Runs one command line, waits until the device is idle, and returns the screen.</summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 2 ? string.Join(' ', words.Skip(2)) : "";
            try
            {
                var ui = Android.Host.Device.Ui;
                switch (words[0])
                {
                    case "tap":
                        var v = Find<View>(words[1]);
                        if (!Shown(v)) return "error: " + words[1] + " is not on the screen";
                        ui.Run(() => v.PerformClick());
                        break;
                    case "type": var t = Find<TextView>(words[1]); ui.Run(() => t.Text = rest); break;
                    case "back": ui.Run(() => Top.OnBackPressed()); break;
                    case "dialog": AnswerDialog(words[1] == "yes"); break;
                    case "item": var list = Find<ListView>(words[1]); ui.Run(() => list.PerformItemClick(int.Parse(words[2]))); break;
                    case "scroll": var l = Find<ListView>(words[1]); ui.Run(() => l.ScrollToEnd()); break;
                    case "link":
                        var w = Find<WebView>(words[1]);
                        ui.Run(() => w.FollowLink(w.Url == null ? rest : new Uri(new Uri(w.Url), rest).ToString()));
                        break;
                    case "pull": Touch(MainWebView(), (0, MotionEventActions.Down, 40), (400, MotionEventActions.Move, 50), (800, MotionEventActions.Move, 400), (1600, MotionEventActions.Up, 400)); break;
                    case "fling":
                        var up = words[1] == "up";
                        Touch(MainWebView(), (0, MotionEventActions.Down, up ? 900 : 300), (100, MotionEventActions.Up, up ? 300 : 900));
                        break;
                    case "net": Android.Host.Device.SetNetwork(words[1] == "on"); break;
                    case "location": Android.Host.Device.Location = new Android.Locations.Location(double.Parse(words[1]), double.Parse(words[2])); break;
                    case "push": Push(words.Skip(1)); break;
                    case "notification": Android.Host.Device.OpenNotification(int.Parse(words[1])); break;
                    case "geo":
                        var g = MainWebView();
                        // The prompt is raised directly, as if a page at that origin had asked for
                        // the location. GeoAnswer only logs the reply.
                        ui.Run(() => g.ChromeClient.OnGeolocationPermissionsShowPrompt(words[1], new GeoAnswer()));
                        break;
                    case "window": var n = MainWebView(); ui.Run(() => NewWindow(n)); break;
                    case "fullscreen":
                        var f = MainWebView();
                        ui.Run(() => f.ChromeClient.OnShowCustomView(new View(f.Context), new CustomViewHidden()));
                        break;
                    case "screen": break;
                    default: return "unknown command: " + words[0];
                }
            }
            catch (Exception x) when (x is ArgumentException || x is IndexOutOfRangeException || x is FormatException || x is InvalidOperationException
                                       || x is Android.Content.Res.Resources.NotFoundException)
            {
                return "error: " + x.Message;
            }
            Settle();
            return Screen();
        }

        static bool Shown(View view)
        {
            // A view counts as shown when it and every parent are Visible. Unlike Android's
            // IsShown, a view that is not attached to a window also passes.
            for (var v = view; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible) return false;
            return true;
        }

        void AnswerDialog(bool yes)
        {
            if (Android.Host.Device.Dialog == null) throw new InvalidOperationException("no dialog is open");
            Android.Host.Device.Ui.Run(() =>
            {
                var dialog = Android.Host.Device.Dialog;
                if (dialog.Progress == null) Android.Host.Device.Dialog = null;
                (yes ? dialog.Positive : dialog.Negative)?.Invoke();
            });
        }

        static void Touch(View view, params (long time, MotionEventActions action, float y)[] moves)
        {
            foreach (var (time, action, y) in moves)
                Android.Host.Device.Ui.Run(() => view.DispatchTouch(MotionEvent.Obtain(time, action, 300, y)));
        }

        static void Push(IEnumerable<string> pairs)
        {
            // key=value pairs; a word without "=" goes on with the value before it ("msg=Hello there").
            var extras = new List<KeyValuePair<string, string>>();
            foreach (var word in pairs)
            {
                var kv = word.Split('=', 2);
                if (kv.Length == 2 || extras.Count == 0) extras.Add(new KeyValuePair<string, string>(kv[0], kv.Length > 1 ? kv[1] : ""));
                else extras[^1] = new KeyValuePair<string, string>(extras[^1].Key, extras[^1].Value + " " + word);
            }
            var intent = new Intent(GcmMessage);
            foreach (var (key, value) in extras) intent.PutExtra(key, value);
            // Only the first receiver type whose filter lists the GCM action gets the intent, and
            // no permission is checked. Android delivers it to every matching receiver that is
            // allowed to get it.
            var receiverType = Android.Host.Device.App.GetTypes().First(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(GcmMessage)));
            Android.Host.Device.Ui.Run(() => ((BroadcastReceiver)Activator.CreateInstance(receiverType)).OnReceive(Android.Host.Device.Context, intent));
        }

        static void NewWindow(WebView view)
        {
            var message = new Message { Obj = new WebView.WebViewTransport() };
            message.Sent += (s, e) => Android.Host.Device.Log("new window: " + (((WebView.WebViewTransport)message.Obj).WebView != null ? "a web view was given" : "none"));
            if (!view.ChromeClient.OnCreateWindow(view, false, true, message)) Android.Host.Device.Log("new window: refused");
        }

        class GeoAnswer : Java.Lang.Object, GeolocationPermissions.ICallback
        {
            public void Invoke(string origin, bool allow, bool retain) => Android.Host.Device.Log($"geolocation {origin}: allow={allow} retain={retain}");
        }

        class CustomViewHidden : Java.Lang.Object, WebChromeClient.ICustomViewCallback
        {
            public void OnCustomViewHidden() => Android.Host.Device.Log("full-screen view hidden");
        }

        /// <summary>What the screen shows: the top activity and its views, then what the OS shows.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            Android.Host.Device.Ui.Run(() =>
            {
                var d = Android.Host.Device.Stack;
                sb.AppendLine($"== {Top?.GetType().Name ?? "(home screen)"}   [stack: {string.Join(" > ", d.Select(a => a.GetType().Name))}]");
                if (Top?.ContentView != null) Describe(sb, Top.ContentView, "  ");
                var dialog = Android.Host.Device.Dialog;
                if (dialog != null)
                    sb.AppendLine($"dialog: {dialog.Title} {dialog.Message} {(dialog.Progress != null ? "progress " + dialog.Progress() : "[yes/no]")}".Replace("  ", " "));
                lock (Android.Host.Device.Notifications)
                    foreach (var n in Android.Host.Device.Notifications)
                        sb.AppendLine($"notification {n.Id}: {n.Notification.Title} | {n.Notification.Text}" +
                                      (n.Notification.Style != null ? " | " + string.Join(" / ", n.Notification.Style.Lines.Select(x => x.Trim())) : ""));
                New(sb, Android.Host.Device.Toasts, ref _toasts, "toast");
                New(sb, Android.Host.Device.Events, ref _events, "event");
                New(sb, Android.Host.Device.SentToOtherApps.Select(i => i.ToString()).ToList(), ref _sent, "sent to another app");
                var hub = Path.Combine(Android.Host.Device.DataDirectory, "hub_registrations.log");
                New(sb, File.Exists(hub) ? File.ReadAllLines(hub).ToList() : new List<string>(), ref _hub, "hub registration");
            });
            return sb.ToString().TrimEnd();
        }

        static void New(StringBuilder sb, List<string> items, ref int shown, string label)
        {
            List<string> copy;
            lock (items) copy = items.ToList();
            for (; shown < copy.Count; shown++) sb.AppendLine($"{label}: {copy[shown]}");
        }

        static void Describe(StringBuilder sb, View view, string indent)
        {
            if (view.Visibility == ViewStates.Gone) return;
            var name = view.Id >= 0 ? Android.Content.Res.Resources.Instance.NameOf(view.Id) : null;
            var hidden = view.Visibility == ViewStates.Invisible ? " (invisible)" : "";
            string line = view switch
            {
                WebView w => $"WebView {w.Url} \"{w.Title}\": {Short(w.Text)}",
                EditText e => $"EditText \"{e.Text}\"" + (e.Enabled ? "" : " (disabled)"),
                Button b => $"Button \"{b.Text}\"" + (b.Enabled ? "" : " (disabled)"),
                TextView t when t.Text.Length > 0 => $"TextView \"{t.Text}\"",
                ListView l => $"ListView ({l.ChildCount} rows)",
                ProgressBar p => $"ProgressBar {p.Progress}/{p.Max}",
                ImageView i => "ImageView" + (view is ImageButton ? " (button)" : ""),
                _ => null,
            };
            if (view.BackgroundColor is Android.Graphics.Color c) line = (line ?? "") + " background " + c;
            if (line != null && (name != null || view.Parent is ListView || view.BackgroundColor != null))
                sb.AppendLine($"{indent}[{name ?? "row"}] {line}{hidden}");
            if (view is ViewGroup g && view is not WebView)
                foreach (var child in g.Children) Describe(sb, child, indent + (line != null ? "  " : ""));
        }

        static string Short(string text) => text.Length > 160 ? text.Substring(0, 160) + "..." : text;
    }
}
