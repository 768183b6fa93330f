using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using GaldaLin.TouchApp.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Jobs
{
    /// <summary>The web service replacement on a free loopback port, over a copy of its shipped data.</summary>
    public sealed class Server : IDisposable
    {
        WebApplication _app;
        public string Data { get; } = Temp.Folder("server");
        public string Url { get; private set; }

        public Server()
        {
            Copy(Path.Combine(AppContext.BaseDirectory, "data"), Data);
            Start();
        }

        void Start(string url = "http://127.0.0.1:0")
        {
            _app = WebService.Build(new[] { "--urls", url, "--data", Data });
            _app.StartAsync().Wait();
            Url = _app.Urls.First();
        }

        public void Stop() => _app.StopAsync().Wait();
        public void Restart() => Start(Url);
        public void Dispose() => _app.DisposeAsync().AsTask().Wait();

        static void Copy(string from, string to)
        {
            foreach (var file in Directory.EnumerateFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>A Normal build's app settings for an app of this server.</summary>
        public string NormalAppInfo(int id, bool push = true, bool footer = true) =>
            $"<AppInfo id=\"{id}\"><WebUrl>{Url}/apps/{id}/index.html</WebUrl><MemberEmail>owner@example.com</MemberEmail><MemberId>7</MemberId>" +
            "<SplashImgName>splash.png</SplashImgName>" +
            (push ? "<GProjectNumber>123456789012</GProjectNumber><AzureConnectionString>Endpoint=sb://localhost/;SharedAccessKey=test</AzureConnectionString>" : "") +
            (footer ? $"<FooterBaseUri>{Url}/apps/{id}/footer.html</FooterBaseUri>" : "") +
            (push ? $"<AzureHubPath>app{id}</AzureHubPath>" : "") + "</AppInfo>";
    }

    static class Temp
    {
        public static string Folder(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "galdalin-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// The device of stubs/Device with the app on it, driven through its command class. Each phone
    /// loads the app and the stand-ins afresh, so that no state is shared with another phone.
    /// </summary>
    public sealed class Phone
    {
        readonly dynamic _session;
        readonly Assembly _android;
        public string Data { get; }
        public string Screen { get; private set; }

        public Phone(Server server, string appInfo = null, string data = null, string appDir = null)
        {
            Data = data ?? Temp.Folder("phone");
            var assets = Temp.Folder("assets");
            File.WriteAllText(Path.Combine(assets, "buildinfo.xml"),
                $"<BuildInfo><WebServiceAddress>{server.Url}/Data.asmx</WebServiceAddress><WSURI>{server.Url}/api/</WSURI></BuildInfo>");
            if (appInfo != null) File.WriteAllText(Path.Combine(assets, "appinfo.xml"), appInfo);

            var context = new DeviceLoadContext(appDir ?? AppContext.BaseDirectory);
            var device = context.LoadFromAssemblyPath(Path.Combine(appDir ?? AppContext.BaseDirectory, "Device.dll"));
            _android = context.LoadFromAssemblyName(new AssemblyName("Mono.Android"));
            _session = Activator.CreateInstance(device.GetType("GaldaLin.TouchApp.Device.Session"), Data, new List<string> { assets });
            Screen = _session.Launch();
        }

        public string Do(string line) => Screen = _session.Execute(line);

        /// <summary>The view of that id on the top screen.</summary>
        public dynamic View(string id) =>
            ((object)_session).GetType().GetMethod("Find").MakeGenericMethod(_android.GetType("Android.Views.View")).Invoke(_session, new object[] { id });

        /// <summary>A static member of the device: what it shows and the state it keeps.</summary>
        public object Device(string member)
        {
            var type = _android.GetType("Android.Host.Device");
            return (object)type.GetProperty(member)?.GetValue(null) ?? type.GetField(member).GetValue(null);
        }

        public string PathOf(string relPath) => Path.Combine(Data, relPath);

        /// <summary>The file that keeps a URL, as the cache index maps it, or null.</summary>
        public string CachedFile(string url)
        {
            var index = PathOf("app_cache/assets.xml");
            if (!File.Exists(index)) return null;
            var entry = System.Xml.Linq.XDocument.Load(index).Root.Elements("fileData").FirstOrDefault(f => (string)f.Attribute("uri") == url);
            return entry == null ? null : PathOf("app_cache/" + (string)entry.Attribute("path"));
        }

        /// <summary>The stored copy of a URL, or null.</summary>
        public string Cached(string url) => CachedFile(url) is string file ? File.ReadAllText(file) : null;

        /// <summary>Sets a long in the app's own preferences, as the app would.</summary>
        public void SetPreference(string key, long value)
        {
            var context = _android.GetType("Android.App.Application").GetProperty("Context").GetValue(null);
            var mode = Enum.ToObject(_android.GetType("Android.Content.FileCreationMode"), 0);
            var prefs = context.GetType().GetMethod("GetSharedPreferences").Invoke(context, new object[] { "PreferencesFile", mode });
            var editor = _android.GetType("Android.Content.ISharedPreferences").GetMethod("Edit").Invoke(prefs, null);
            var editorType = _android.GetType("Android.Content.ISharedPreferencesEditor");
            editorType.GetMethod("PutLong").Invoke(editor, new object[] { key, value });
            editorType.GetMethod("Commit").Invoke(editor, null);
        }

        /// <summary>A finger on the main web view: (milliseconds, 0 down / 1 up / 2 move, y).</summary>
        public string Touch(params (long time, int action, float y)[] moves)
        {
            var motion = _android.GetType("Android.Views.MotionEvent");
            var actions = _android.GetType("Android.Views.MotionEventActions");
            var view = View("HtmlView");
            foreach (var (time, action, y) in moves)
            {
                var e = motion.GetMethod("Obtain").Invoke(null, new object[] { time, Enum.ToObject(actions, action), 300f, y });
                OnUiThread(() => view.DispatchTouch((dynamic)e));
            }
            return Do("screen");
        }

        /// <summary>The last exception that reached the UI thread's loop (on a device, a crash), or null.</summary>
        public object UiError => ((dynamic)Device("Ui")).LastError;

        /// <summary>Runs the work on the UI thread, as one message, without waiting for the device to settle.</summary>
        public void OnUiThread(Action work)
        {
            var ui = Device("Ui");
            ui.GetType().GetMethod("Run").Invoke(ui, new object[] { work });
        }

        /// <summary>Waits for what a background task of the app leaves behind.</summary>
        public static void Eventually(Func<bool> condition, int ms = 10000)
        {
            var end = Environment.TickCount64 + ms;
            while (!condition())
            {
                if (Environment.TickCount64 > end) Assert.Fail("condition not met in time");
                Thread.Sleep(50);
            }
        }

        /// <summary>A copy of the app's folder, whose assets a test may change.</summary>
        public static string CopyOfApp()
        {
            var dir = Temp.Folder("app");
            foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dir, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dir;
        }

        class DeviceLoadContext : AssemblyLoadContext
        {
            readonly string _dir;
            public DeviceLoadContext(string dir) { _dir = dir; }

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(_dir, name.Name + ".dll");
                return File.Exists(path) && !name.Name.StartsWith("System.") && !name.Name.StartsWith("Microsoft.") ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
