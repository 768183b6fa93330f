// Stand-ins for the small parts of Mono.Android that the viewer calls: Android.OS, Android.Util,
// Android.Graphics, Android.Net, Android.Locations, Android.Preferences, Android.Runtime, Android.Resource, Java.*.
using System;
using System.IO;
using Android.Content;
using Android.Host;

namespace Android
{
    public static class Resource
    {
        public static class String
        {
            public const int Yes = 0x01040013;
            public const int No = 0x01040009;
        }
        public static class Drawable
        {
            public const int SymDefAppIcon = 0x0108008d;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Provider
{
    public static class Settings { }
}

namespace Android.Database
{
    public interface ICursor { }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Lollipop in this stub; on Android it is the API level of the device the app
            /// runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Lollipop;
        }
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Device.Ui.IsCurrent ? MainLooper : null;
    }

    public class Handler
    {
        /// <summary>
        /// The looper is ignored: Post always queues on the stub's UI thread, whereas Android runs
        /// the action on that looper's own thread.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { Device.Ui.Enqueue(action); return true; }
    }

    public class Message : Java.Lang.Object
    {
        public Java.Lang.Object Obj { get; set; }
        public event EventHandler Sent;
        public void SendToTarget() => Sent?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int HeightPixels { get; } = 1280;
        public int DensityDpi { get; } = 160;
    }

    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            lock (Device.Logcat) Device.Logcat.Add($"{level}/{tag}: {msg}");
            if (Environment.GetEnvironmentVariable("DEVICE_LOGCAT") == "1") Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int byteCount) { ByteCount = byteCount; }
        public int ByteCount { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            // Nothing is decoded here: ByteCount is the stream's length, and unreadable data still
            // gives a bitmap, unlike Android, which returns null for it.
            return new Bitmap((int)copy.Length);
        }
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(0);
    }

    public readonly struct Color
    {
        public Color(int r, int g, int b, int a = 255) { R = r; G = g; B = b; A = a; }
        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public override string ToString() => $"#{R:x2}{G:x2}{B:x2}";
    }

    public static class PorterDuff
    {
        public enum Mode { SrcIn = 5 }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public override string ToString() => _text;
    }

    public class NetworkInfo
    {
        /// <summary>
        /// Always true here; the stub signals a missing network only by ActiveNetworkInfo being
        /// null.
        /// </summary>
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo => Device.NetworkAvailable ? new NetworkInfo() : null;
    }
}

namespace Android.Locations
{
    public class Criteria { }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class LocationManager
    {
        /// <summary>
        /// Criteria and enabledOnly are ignored; the answer is always gps.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";
        public Location GetLastKnownLocation(string provider) => Device.Location;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }

    public interface IRunnable { void Run(); }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }

    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
