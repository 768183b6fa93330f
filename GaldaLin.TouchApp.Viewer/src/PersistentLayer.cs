/*
 * Wraps one private SharedPreferences file in a lazily created singleton. Values are read directly
 * and written through an Editor whose puts chain until Commit. Dates are saved as UTC ticks in a
 * long.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// The app's own preferences, kept in the <see cref="AppCore.PREF_FILE_NAME"/> file. Dates are stored
    /// as UTC ticks.
    /// </summary>
    internal class PersistentLayer
    {
        /// <summary>
        /// Lazy creates the layer once, on the first Instance access, even when several threads
        /// reach it together.
        /// </summary>
        static readonly Lazy<PersistentLayer> _instance = new Lazy<PersistentLayer>(() => new PersistentLayer());
        public static PersistentLayer Instance { get { return _instance.Value; } }

        readonly ISharedPreferences _prefs;

        PersistentLayer()
        {
            _prefs = Application.Context.GetSharedPreferences(AppCore.PREF_FILE_NAME, FileCreationMode.Private);
        }

        public bool GetBool(string key, bool defValue) { return _prefs.GetBoolean(key, defValue); }

        public DateTime GetDateTime(string key, DateTime defValue)
        {
            // -1 marks a missing key. Stored ticks are never negative, so any negative value falls
            // back to defValue.
            var ticks = _prefs.GetLong(key, -1);
            return ticks < 0 ? defValue : new DateTime(ticks, DateTimeKind.Utc);
        }

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) { return _prefs.GetStringSet(key, defValues); }

        public Editor Edit() { return new Editor(_prefs.Edit()); }

        public class Editor
        {
            readonly ISharedPreferencesEditor _editor;
            internal Editor(ISharedPreferencesEditor editor) { _editor = editor; }

            public Editor PutBool(string key, bool value) { _editor.PutBoolean(key, value); return this; }
            /// <summary>
            /// Converted to UTC first, so a local time and the same instant in UTC store equal
            /// ticks. A value of Unspecified kind is treated as local by ToUniversalTime.
            /// </summary>
            public Editor PutDateTime(string key, DateTime value) { _editor.PutLong(key, value.ToUniversalTime().Ticks); return this; }
            public Editor PutStringSet(string key, ICollection<string> values) { _editor.PutStringSet(key, values); return this; }
            /// <summary>
            /// Nothing is written until Commit, which returns whether the write succeeded.
            /// </summary>
            public bool Commit() { return _editor.Commit(); }
        }
    }
}
