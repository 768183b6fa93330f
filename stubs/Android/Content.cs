// Stand-in for Android.Content (contexts, intents, preferences, assets, resources) and Android.OS bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000,
        NoUserAction = 0x00040000, TaskOnHome = 0x00004000,
    }

    public class ActivityNotFoundException : Exception { }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string LocationService = "location";
        public const string DownloadService = "download";

        static readonly Dictionary<string, object> Services = new Dictionary<string, object>();

        public virtual object GetSystemService(string name)
        {
            lock (Services)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        NotificationService => new Android.App.NotificationManager(),
                        LocationService => new Android.Locations.LocationManager(),
                        DownloadService => (object)new Android.App.DownloadManager(),
                        _ => null
                    };
                    Services[name] = service;
                }
                return service;
            }
        }

        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();
        /// <summary>
        /// A fixed name in this stub, where Android takes it from the app's manifest.
        /// </summary>
        public string PackageName => "galdalin.touchapp";

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params object[] args) => Resources.GetString(resId, args);

        public Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            var path = Path.Combine(Device.DataDirectory, "app_" + name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.IO.File CacheDir
        {
            get
            {
                var path = Path.Combine(Device.DataDirectory, "cache");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Receivers.Add((receiver, filter));
            // Always null here, because this stub keeps no sticky broadcasts. Android returns the
            // current sticky intent matching the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // Throws System.ArgumentException here. On Android the error is Java's
            // IllegalArgumentException, so a handler written for that type does not catch this
            // one.
            if (Device.Receivers.RemoveAll(r => ReferenceEquals(r.receiver, receiver)) == 0)
                throw new ArgumentException("Receiver not registered");
        }

        public virtual void StartActivity(Intent intent) => Android.App.ActivityManager.Start(intent, null, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        Bundle _extras;
        public Bundle Extras => _extras;

        Bundle Ensure() => _extras ??= new Bundle();
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string key, string value) { Ensure().Put(key, value); return this; }
        public Intent PutExtra(string key, int value) { Ensure().Put(key, value); return this; }
        public Intent PutExtra(string key, bool value) { Ensure().Put(key, value); return this; }
        public string GetStringExtra(string key) => _extras?.GetString(key);
        public int GetIntExtra(string key, int def) => _extras != null && _extras.Values.TryGetValue(key, out var v) && v is int i ? i : def;

        public override string ToString()
        {
            var parts = new List<string> { Action ?? Component?.Name };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            if (_extras != null) parts.AddRange(_extras.Values.Select(kv => kv.Key + "=" + kv.Value));
            return string.Join(" ", parts);
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        public List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        long GetLong(string key, long defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept in memory and written to &lt;data&gt;/shared_prefs/NAME.json.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> Open_ = new Dictionary<string, SharedPreferences>();
        readonly string _path;
        readonly Dictionary<string, JsonElement> _values;

        SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
        }

        public static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Device.DataDirectory, "shared_prefs", name + ".json");
            lock (Open_)
            {
                if (!Open_.TryGetValue(path, out var prefs)) Open_[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        bool TryGet(string key, out JsonElement value) { lock (_values) return _values.TryGetValue(key, out value); }
        public string GetString(string key, string defValue) => TryGet(key, out var v) ? v.GetString() : defValue;
        public bool GetBoolean(string key, bool defValue) => TryGet(key, out var v) ? v.GetBoolean() : defValue;
        public long GetLong(string key, long defValue) => TryGet(key, out var v) ? v.GetInt64() : defValue;
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) =>
            TryGet(key, out var v) ? v.EnumerateArray().Select(e => e.GetString()).ToList() : defValues;
        /// <summary>
        /// Edit returns the preferences themselves, so each Put is seen by readers at once, even
        /// without Commit. Android's editor holds its changes until Commit or Apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        ISharedPreferencesEditor Put(string key, object value)
        {
            lock (_values) _values[key] = JsonSerializer.SerializeToElement(value);
            return this;
        }
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
        public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
        public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values);

        /// <summary>
        /// Always true here, and a failing write throws instead. Android returns false when the
        /// write fails.
        /// </summary>
        public bool Commit()
        {
            lock (_values)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }
            return true;
        }
        /// <summary>
        /// Writes to disk at once. Android's Apply updates memory at once and writes the file in
        /// the background.
        /// </summary>
        public void Apply() => Commit();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: the device's extra asset folders first, then the app's own Assets folder.</summary>
    public class AssetManager
    {
        string Find(string path)
        {
            path = path.TrimStart('/');
            return Device.AssetDirectories.Select(d => Path.Combine(d, path)).FirstOrDefault(File.Exists);
        }

        public Stream Open(string path) =>
            Find(path) is string file ? File.OpenRead(file) : throw new Java.IO.FileNotFoundException(path);

        public string[] List(string path) =>
            Device.AssetDirectories.Select(d => Path.Combine(d, path ?? ""))
                .Where(Directory.Exists)
                .SelectMany(d => Directory.EnumerateFileSystemEntries(d).Select(Path.GetFileName))
                .Distinct().ToArray();
    }

    /// <summary>The app's resources: the ids of its Resource class, its strings and its layouts.</summary>
    public class Resources
    {
        public static Resources Instance { get; private set; }
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        readonly Dictionary<int, string> _strings = new Dictionary<int, string>();
        readonly Dictionary<int, string> _layouts = new Dictionary<int, string>();
        readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        readonly Dictionary<int, string> _idNames = new Dictionary<int, string>();

        static Dictionary<string, int> Fields(Type resource, string kind) =>
            resource?.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null))
            ?? new Dictionary<string, int>();

        internal static void Load(Assembly app, string appDir)
        {
            var res = new Resources();
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            var stringsFile = Path.Combine(appDir, "Resources", "values", "Strings.xml");
            var texts = File.Exists(stringsFile)
                ? XDocument.Load(stringsFile).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
            foreach (var (name, id) in Fields(resource, "String"))
                if (texts.TryGetValue(name, out var text)) res._strings[id] = text;
            // Platform strings give their field names in this stub, where Android gives the
            // system's localized text.
            foreach (var (name, id) in Fields(typeof(Android.Resource), "String"))
                res._strings[id] = name;
            foreach (var (name, id) in Fields(resource, "Layout"))
                res._layouts[id] = Path.Combine(appDir, "Resources", "layout", name + ".axml");
            foreach (var (name, id) in Fields(resource, "Id"))
            {
                res._ids[name] = id;
                res._idNames[id] = name;
            }
            Instance = res;
        }

        public string GetString(int id) => _strings.TryGetValue(id, out var s) ? s : throw new NotFoundException("string " + id);

        /// <summary>Android's "%1$s" formats, with .NET's formatting of the arguments.</summary>
        public string GetString(int id, params object[] args)
        {
            int next = 0;
            var format = Regex.Replace(GetString(id).Replace("{", "{{").Replace("}", "}}"), @"%(?:(\d+)\$)?[sd]",
                m => "{" + (m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++) + "}");
            return string.Format(format, args);
        }

        public string LayoutFile(int id) => _layouts.TryGetValue(id, out var f) ? f : throw new NotFoundException("layout " + id);
        public int IdOf(string name) => _ids.TryGetValue(name, out var id) ? id : throw new NotFoundException("id " + name);
        public string NameOf(int id) => _idNames.TryGetValue(id, out var name) ? name : null;

        public class NotFoundException : Exception
        {
            public NotFoundException(string what) : base("Resource not found: " + what) { }
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal void Put(string key, object value) => Values[key] = value;

        public bool IsEmpty => Values.Count == 0;
        public void PutString(string key, string value) => Values[key] = value;
        /// <summary>
        /// A value of another type gives its ToString text here, and the same holds for the
        /// overload below. Android returns null, or the default, for a value that is not a string.
        /// </summary>
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public string GetString(string key, string defValue) => Values.TryGetValue(key, out var v) && v != null ? v.ToString() : defValue;
        public bool GetBoolean(string key, bool defValue) => Values.TryGetValue(key, out var v) && v is bool b ? b : defValue;
    }
}
