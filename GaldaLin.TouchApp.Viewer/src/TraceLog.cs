/*
 * Formats messages and writes them under a tag to the Android log at one of five levels.
 */
using Android.Util;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// Formats a message and writes it to the Android log at the given level.
    /// </summary>
    internal static class TraceLog
    {
        static string Format(string format, object[] args)
        {
            // With no arguments the format is written as is, so braces in a plain message cannot
            // make string.Format throw.
            return (args == null || args.Length == 0) ? format : string.Format(format, args);
        }

        public static void Error(string tag, string format, params object[] args) { Log.Error(tag, Format(format, args)); }
        public static void Warn(string tag, string format, params object[] args) { Log.Warn(tag, Format(format, args)); }
        public static void Info(string tag, string format, params object[] args) { Log.Info(tag, Format(format, args)); }
        public static void Debug(string tag, string format, params object[] args) { Log.Debug(tag, Format(format, args)); }
        public static void Verbose(string tag, string format, params object[] args) { Log.Verbose(tag, Format(format, args)); }
    }
}
