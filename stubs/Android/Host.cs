// Stand-in for the Android OS around one app: the UI thread (looper) with its SynchronizationContext,
// the device's state (network, location) and what the OS shows (dialogs, toasts, notifications,
// intents to other apps, downloads). stubs/Device and the tests drive it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Host
{
    /// <summary>The UI thread: one queue of messages, run in order on one thread.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;
        int _pending;
        long _lastWork = Environment.TickCount64;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;
        public Exception LastError { get; private set; }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception x) { LastError = x; Console.Error.WriteLine("[ui] " + x); }
                finally { Interlocked.Decrement(ref _pending); _lastWork = Environment.TickCount64; }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref _pending);
        public override void OperationCompleted() { Interlocked.Decrement(ref _pending); _lastWork = Environment.TickCount64; }

        public void Enqueue(Action work)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(work);
        }

        /// <summary>Runs the work on the UI thread and waits for it.</summary>
        public void Run(Action work)
        {
            if (IsCurrent) { work(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { work(); } catch (Exception x) { error = x; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new AggregateException(error);
        }

        /// <summary>Background work that the screen waits for (a page load, a download).</summary>
        public void Track(System.Threading.Tasks.Task task)
        {
            OperationStarted();
            task.ContinueWith(t => OperationCompleted());
        }

        /// <summary>Waits until no message, async handler or tracked work is left, and a short quiet spell has passed.</summary>
        public bool Settle(int timeoutMs = 30000, int quietMs = 60)
        {
            var end = Environment.TickCount64 + timeoutMs;
            while (Environment.TickCount64 < end)
            {
                if (Volatile.Read(ref _pending) <= 0 && Environment.TickCount64 - _lastWork >= quietMs)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }
    }

    public class Dialog
    {
        public string Title, Message;
        public Action Positive, Negative;
        public Func<string> Progress;
        public Action Dismissed;
    }

    public class ShownNotification
    {
        public int Id;
        public Notification Notification;
    }

    /// <summary>The device: one app, its folders, its state and what it shows.</summary>
    public static class Device
    {
        public static UiThread Ui { get; private set; }
        public static Assembly App { get; private set; }
        public static string AppDirectory { get; private set; }
        public static string DataDirectory { get; private set; }
        public static IList<string> AssetDirectories { get; private set; }
        public static bool NetworkAvailable { get; private set; } = true;
        public static Android.Locations.Location Location { get; set; }

        public static Dialog Dialog { get; set; }
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<ShownNotification> Notifications = new List<ShownNotification>();
        public static readonly List<Intent> SentToOtherApps = new List<Intent>();
        public static readonly List<string> Events = new List<string>();
        public static readonly List<string> Logcat = new List<string>();
        internal static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public static Context Context => Application.Context;

        /// <summary>Boots the device around the app assembly: its Resources, Assets and Properties lie beside it.</summary>
        public static void Boot(Assembly app, string dataDir, IEnumerable<string> extraAssetDirs = null)
        {
            App = app;
            AppDirectory = Path.GetDirectoryName(app.Location);
            DataDirectory = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDirectory);
            var assets = (extraAssetDirs ?? Enumerable.Empty<string>()).Select(Path.GetFullPath).ToList();
            assets.Add(Path.Combine(AppDirectory, "Assets"));
            AssetDirectories = assets;
            Ui = new UiThread();
            Application.Context = new Application();
            Android.Content.Res.Resources.Load(app, AppDirectory);
        }

        /// <summary>The launcher's part: starts the activity marked MainLauncher = true.</summary>
        public static void Launch()
        {
            var main = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Ui.Run(() => ActivityManager.Start(new Intent(Context, main), null, -1));
        }

        public static Activity Top => ActivityManager.Top;
        public static IReadOnlyList<Activity> Stack => ActivityManager.Stack;

        /// <summary>What the device shows of its own: downloads, answers to a page, new windows.</summary>
        public static void Log(string text)
        {
            lock (Events) Events.Add(text);
        }

        public static void SetNetwork(bool on)
        {
            NetworkAvailable = on;
            Ui.Run(() => SendBroadcast(new Intent("android.net.conn.CONNECTIVITY_CHANGE")));
        }

        public static void SendBroadcast(Intent intent)
        {
            foreach (var (receiver, filter) in Receivers.ToList())
                if (filter.Actions.Contains(intent.Action))
                    receiver.OnReceive(Context, intent);
        }

        /// <summary>Opens shown notification N (as a user taps it): sends its intent and, with auto-cancel, removes it.</summary>
        public static void OpenNotification(int id)
        {
            Ui.Run(() =>
            {
                var shown = Notifications.LastOrDefault(n => n.Id == id) ?? throw new ArgumentException("no notification " + id);
                if (shown.Notification.AutoCancel) Notifications.Remove(shown);
                shown.Notification.ContentIntent?.Send();
            });
        }
    }
}
