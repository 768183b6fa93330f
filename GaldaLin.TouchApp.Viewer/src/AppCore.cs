/*
 * Gives static access to the app's stored settings and resources on Android. Build info and the
 * bundled app info are read once from assets. The current app info comes from a private data
 * folder, or from the bundled asset if nothing has been saved there. The push log database and the
 * default web view user agent are created on first use. Saves of app info are chained onto one
 * task under a shared lock, so writes to appinfo.xml happen in call order. Each successful write
 * replaces the cached current info, and ReloadAppInfo clears that cache so the next read goes back
 * to storage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;

using GaldaLin.TouchApp.Viewer.Utils;
using GaldaLin.TouchApp.Viewer.Android.Webservice;

using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;

using Android.App;
using Android.Provider;
using Android.Database;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Android.Preferences;

namespace GaldaLin.TouchApp.Viewer
{
    internal static class AppCore
    {
		/// <summary>
		/// Created on first access through the Lazy default constructor.
		/// </summary>
		public static ThreadSafeRandom Random { get { return _lzRand.Value; } }
        /// <summary>
        /// Decided by the bundled asset's build type, not by the saved current info. The assignment
        /// inside ?? stores the result, so later reads skip the lookup.
        /// </summary>
        public static bool IsPreviewApp { get { return (_isPreviewApp ?? (_isPreviewApp = (BundleAppInfo.Build == AppInfo.BuildType.Preview))).Value; } }
        /// <summary>
        /// A preview app is never reported as disabled. Otherwise the current info's IsActive flag
        /// decides, so reading this can load CurrentAppInfo from storage.
        /// </summary>
        public static bool IsDisabled { get { return !IsPreviewApp && !CurrentAppInfo.IsActive; } }
        public static Uri WSPath { get { return BuildInfoData.WSURI; } }

        /// <summary>
        /// Queues an asynchronous write and returns the task for the whole queue so far. A null
        /// info is logged and ignored, and the call returns the pending save task or an already
        /// completed task.
        /// </summary>
        public static Task SaveAppInfo(AppInfo info)
        {
            if (info == null)
            {
                TraceLog.Warn(TAG, "Ignoring call to SaveCurrentAppInfo with null argument");
                return _saveCurInfoTask ?? Task.FromResult(true);
            }

            lock (_lock)
            {
                if (_saveCurInfoTask != null)
                {
                    // ContinueWith without options runs even if the earlier save faulted. Saves
                    // therefore keep call order, and a later info cannot be overwritten by an
                    // earlier save that finishes late.
                    _saveCurInfoTask = _saveCurInfoTask.ContinueWith(t => SaveAppInfoInternal(info));
                }
                else
                {
                    _saveCurInfoTask = Task.Run(() => SaveAppInfoInternal(info));
                }

                return _saveCurInfoTask;
            }
        }

        /// <summary>
        /// Replaces appinfo.xml in the data folder. The cached current info is updated only after
        /// the stream is written and closed, so the cache never holds info whose save threw.
        /// Exceptions are logged by type name and rethrown, so the returned save task faults.
        /// </summary>
        private static void SaveAppInfoInternal(AppInfo info)
        {
            string path = Path.Combine(DataPath, "appinfo.xml");
            try
            {
                using (FileStream output = File.Create(path))
                {
                    info.WriteToStream(output);
                }
                // Same lock that CurrentAppInfo reads under, so readers never see a half-finished
                // swap.
                lock (_lock)
                {
                    _CurAppInfo = info;
                }
            }
            catch (Exception x)
            {
                TraceLog.Error(TAG, "Failed saving appinfo xml - {0}", x.GetType().Name);
                throw;
            }
        }

		/// <summary>
		/// The next CurrentAppInfo read reloads from the saved file, or from the bundled asset if
		/// none exists.
		/// </summary>
		public static void ReloadAppInfo()
		{
			lock (_lock)
			{
				_CurAppInfo = null;
			}
		}

        public static string GetUniqueFilePath(string dir) => Path.Combine(dir, GetUniqueFileName(dir));
        /// <summary>
        /// Returns only the file name, not the full path. Each collision draws a new name. The
        /// method throws as soon as the 2000th replacement is drawn, so at most 2000 names are
        /// checked against the directory.
        /// </summary>
        public static string GetUniqueFileName(string dir)
        {
            var path = GenerateRandomFileName();
            var filepath = Path.Combine(dir, path);
            int tries = 0;
            while (File.Exists(filepath))
            {
                path = GenerateRandomFileName();
                filepath = Path.Combine(dir, path);
                if (++tries >= 2000)
                {
                    throw new InvalidOperationException(string.Format("Unable to generate a unique file name in {0} after {1} attempts. This most likely means there are too many files in the directory.", dir, tries));
                }
            }

            return path;
        }

        /// <summary>
        /// Builds numChars characters taken from GEN_FILE_CHARS, then appends suffix. With the
        /// defaults that is 32 characters plus ".dat", 36 in all.
        /// </summary>
        public static string GenerateRandomFileName(int numChars = GEN_FILE_NUM_CHARS, string suffix = GEN_FILE_SUFFIX) 
		{
			if ( numChars < 3 )
			{
				throw new ArgumentOutOfRangeException("numChars", numChars, "Generated random file names must have atleast 3 characters");
			}
            // The values are used directly as indices into GEN_FILE_CHARS, so they must stay below
            // its length of 39.
            var seq = Random.NextSequence(numChars, 0, GEN_FILE_CHARS.Length);
			var rand = from val in seq
			           select GEN_FILE_CHARS[val];
            return string.Format("{0}{1}", string.Concat(rand), suffix);
        }

		/// <summary>
		/// Resolved once and cached. GetDir creates the private directory if it does not exist yet.
		/// </summary>
		public static string DataPath 
		{ 
			get 
			{
				if (_dataPath == null)
				{
                    _dataPath = Application.Context.GetDir(DATA_FOLDER, FileCreationMode.Private).AbsolutePath;
                }
				return _dataPath;
			}
		}

        /// <summary>
        /// Opens PushLog.db in the data folder on first access. The same instance is returned from
        /// then on.
        /// </summary>
        public static PushLogDB PushLogDB
        {
            get
            {
                if (_pushLogDB == null)
                {
                    string path = Path.Combine(DataPath, "PushLog.db");
                    _pushLogDB = new PushLogDB(new SQLiteConnection(_sqlPlatform, path, true, null, null, null));
                }
                return _pushLogDB;
            }
        }

        /// <summary>
        /// An IOException is logged and leaves the value null while still marking it loaded, so
        /// later reads return null without retrying. Any other exception is rethrown before the
        /// flag is set, so the next read tries again.
        /// </summary>
        public static BuildInfo BuildInfoData
        {
            get
            {
                if (!_BuildInfoInitialized)
                {
                    try
                    {
                        var ctx = Application.Context;
                        using (var input = ctx.Assets.Open("buildinfo.xml"))
                        {
                            _BuildInfo = BuildInfo.FromStream(input);
                        }
                    }
                    catch (IOException io)
                    {
                        TraceLog.Error(TAG, "Error reading bundle BuildInfo.xml: {0} - {1}", io.GetType().Name, io.Message);
                    }
                    catch (Exception x)
                    {
                        TraceLog.Error(TAG, "Error loading bundle BuildInfo.xml: {0} - {1}", x.GetType().Name, x.Message);
                        throw;
                    }
                    _BuildInfoInitialized = true;
                }
                return _BuildInfo;
            }
        }

		/// <summary>
		/// Both .NET and Java IO failures are logged and leave the value null permanently. Other
		/// exceptions propagate and leave it unloaded.
		/// </summary>
		public static AppInfo BundleAppInfo
		{
			get
			{
				if (!_BundleAppInfoInitialized)
				{
                    try
                    {
                        var ctx = Application.Context;
                        using (var stream = ctx.Assets.Open("appinfo.xml"))
                        {
                            _BundleAppInfo = AppInfo.FromStream(stream);
                        }
                    }
                    catch (IOException)
                    {
                        TraceLog.Error(TAG, "Could not read AppInfo from assets");
                    }
                    catch (Java.IO.IOException)
                    {
                        TraceLog.Error(TAG, "Could not find or read AppInfo from assets");
                    }
					_BundleAppInfoInitialized = true;
				}
				return _BundleAppInfo;
			}
		}

		/// <summary>
		/// Under the shared lock, returns the cached info or loads it. The saved file in the data
		/// folder is preferred over the bundled asset. A caught IOException leaves the cache null,
		/// so the next read tries again.
		/// </summary>
		public static AppInfo CurrentAppInfo
        {
            get
            {
                lock (_lock)
                {
                    if (_CurAppInfo == null)
                    {
                        string path = Path.Combine(DataPath, "appinfo.xml");
                        try
                        {
                            if (File.Exists(path))
                            {
                                using (var file = File.OpenRead(path))
                                {
                                    _CurAppInfo = AppInfo.FromStream(file);
                                }
                            }
                            else
                            {
                                using (var stream = Application.Context.Assets.Open("appinfo.xml"))
                                {
                                    _CurAppInfo = AppInfo.FromStream(stream);
                                }
                            }
                        }
                        catch (IOException)
                        {
                            TraceLog.Error(TAG, "Error reading Current AppInfo");
                        }
                    }
                    return _CurAppInfo;
                }
            }
        }

        /// <summary>
        /// Computed once. On API 17 and later the static platform call is enough. Older versions
        /// need a real WebView, so that path is serialized with _uaLock.
        /// </summary>
        public static string DefaultUserAgent 
        {
            get
            {
                if (_defaultUserAgent == null)
                {
                    if ((int)Build.VERSION.SdkInt >= 17)
                    {
                        _defaultUserAgent = global::Android.Webkit.WebSettings.GetDefaultUserAgent(Application.Context);
                    }
                    else
                    {
                        lock (_uaLock)
                        {
                            // Re-checked inside the lock, so a caller that waited while another
                            // thread built the WebView reuses its result instead of building a
                            // second one.
                            if (_defaultUserAgent != null)
                            {
                                return _defaultUserAgent;
                            }
                            SetDefaultUserAgent(); 
                        }
                    }
                }
                return _defaultUserAgent;
            }
        }

        /// <summary>
        /// A WebView can only be built on the main looper thread. From any other thread the work is
        /// posted there, and this thread blocks until the event is set.
        /// </summary>
        static void SetDefaultUserAgent()
        {
            // We need the mainLooper to instantiate the webview
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                MakeWebviewAndGetDefaultUA(null);
            }
            else
            {
                var mainLooper = new Handler(Looper.MainLooper);
                using (var mre = new System.Threading.ManualResetEventSlim())
                {
                    mainLooper.Post(() => MakeWebviewAndGetDefaultUA(mre));
                    mre.Wait();
                }
            }
        }

        /// <summary>
        /// A null mre means the caller is already on the main thread and is not waiting on a
        /// signal. The WebView is destroyed before the signal, so the waiting thread resumes only
        /// after cleanup.
        /// </summary>
        static void MakeWebviewAndGetDefaultUA(System.Threading.ManualResetEventSlim mre)
        {
            var wv = new global::Android.Webkit.WebView(Application.Context);
            _defaultUserAgent = wv.Settings.UserAgentString;
            wv.Destroy();
            wv.Dispose();
            wv = null;

            if (mre != null) mre.Set();
        }

        /// <summary>
        /// Saves the app info of a previewed app, built from its application view.
        /// </summary>
        public static Task UpdateAppInfo(ApplicationView view)
        {
            // The notification hub, Android project number and base properties are copied below
            // only when present. Otherwise they keep the AppInfo defaults.
            var info = new AppInfo
            {
                AppId = view.Id,
                MemberId = view.MemberId,
                WebUrl = view.WebUrl,
                AppType = view.AppType,
                IsActive = view.IsActive,
                Build = AppInfo.BuildType.Preview,
            };
            if (view.NotificationHub != null)
            {
                info.AzureHubPath = view.NotificationHub.HubPath;
                info.AzureConnectionString = view.NotificationHub.ConnectionString;
            }
            if (view.Properties != null && view.Properties.AndroidProperties != null)
            {
                info.GProjectNumber = view.Properties.AndroidProperties.GoogleProjectNumber;
            }
            if (view.Properties != null && view.Properties.BaseProperties != null)
            {
                info.EnableZoom = view.Properties.BaseProperties.EnableZoom;
                info.EnableZoomUI = view.Properties.BaseProperties.EnableZoomUI;
                info.UserAgent = view.Properties.BaseProperties.UserAgent;
                info.Orientation = view.Properties.BaseProperties.Orientation;
            }
            // The splash image is recorded by its full path, and only if the file already exists
            // in the data folder.
            var splash = Path.Combine(DataPath, SPLASH_FILENAME);
            if (File.Exists(splash))
            {
                info.SplashImgName = splash;
            }
            return SaveAppInfo(info);
        }

        public const string SPLASH_FILENAME = "splash.png";

        public const int GEN_FILE_NUM_CHARS = 32;
        public const string GEN_FILE_SUFFIX = ".dat";
        /// <summary>
        /// 39 characters, so each default name has 39^32 possible values.
        /// </summary>
        public const string GEN_FILE_CHARS = "abcdefghijklmnopqrstuvwxyz0123456789_~-";

        public const string PREF_FILE_NAME = "PreferencesFile";
        public const string PREF_KEY_WEBVIEW_REFRESH = "KEY_WEBVIEW_REFRESH";

        const string DATA_FOLDER = "data";
        static string _dataPath = null;

        static string _defaultUserAgent = null;

        static PushLogDB _pushLogDB = null;

		static AppInfo _BundleAppInfo = null;
		static bool _BundleAppInfoInitialized = false;

		static AppInfo _CurAppInfo = null;

        static bool _BuildInfoInitialized = false;
        static BuildInfo _BuildInfo = null;
		static Lazy<ThreadSafeRandom> _lzRand = new Lazy<ThreadSafeRandom>();

        /// <summary>
        /// _lock guards _CurAppInfo and _saveCurInfoTask. _uaLock only serializes the WebView-based
        /// user agent lookup.
        /// </summary>
        static readonly object _lock = new object();
        static readonly object _uaLock = new object();

        static readonly SQLitePlatformAndroid _sqlPlatform = new SQLitePlatformAndroid();
		/// <summary>
		/// Tail of the save chain; every non-null SaveAppInfo call appends to it.
		/// </summary>
		static Task _saveCurInfoTask = null;

        static bool? _isPreviewApp = null;
        const string TAG = "AppCore";
    }
}
