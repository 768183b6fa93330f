using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using SQLite;

using GaldaLin.TouchApp.PushLog;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// The push log store of the app: the logs of the current app, fetched from the push log API and
    /// kept in SQLite. Reads leave out deleted logs.
    /// </summary>
    public class PushLogDB
    {
        const string TAG = "PushLogDB";
        const string LATEST = "GetLatestPushLog/";
        const string LATEST_PREVIEWER = "GetLatestPreviewerPushLog/";

        readonly SQLiteConnection _db;
        readonly object _lock = new object();
        DateTime _lastRefresh = DateTime.MinValue;

        public PushLogDB(SQLite.Net.SQLiteConnection connection)
        {
            _db = connection;
            _db.CreateTable<Logs>();
        }

        /// <summary>
        /// Gets the latest logs from the server, unless the last successful refresh is younger than
        /// <paramref name="seconds"/>.
        /// </summary>
        public Task RefreshDataAsync(int seconds)
        {
            if (DateTime.UtcNow - _lastRefresh < TimeSpan.FromSeconds(seconds))
            {
                return Task.FromResult(true);
            }
            return RefreshAsync();
        }

        /// <summary>
        /// The next refresh goes to the server.
        /// </summary>
        public void ResetRefreshTimeout()
        {
            _lastRefresh = DateTime.MinValue;
        }

        /// <summary>
        /// Refreshes now; fails when the log is still missing afterwards.
        /// </summary>
        public async Task<Logs> FetchLogAsync(int id)
        {
            await RefreshAsync().ConfigureAwait(false);
            var log = Get(id);
            if (log == null)
            {
                throw new KeyNotFoundException(string.Format("Push log {0} is not on the server", id));
            }
            return log;
        }

        async Task RefreshAsync()
        {
            var path = (AppCore.IsPreviewApp ? LATEST_PREVIEWER : LATEST) + AppCore.CurrentAppInfo.AppId;
            string result;
            using (var client = new HttpClient { BaseAddress = AppCore.WSPath, Timeout = TimeSpan.FromSeconds(30) })
            using (var resp = await client.GetAsync(path).ConfigureAwait(false))
            {
                resp.EnsureSuccessStatusCode();
                result = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            }

            var post = JsonConvert.DeserializeObject<APIPostLog>(result);
            var logs = post == null || post.Payload == null ? null : JsonConvert.DeserializeObject<List<Logs>>(post.Payload);
            if (logs != null)
            {
                lock (_lock)
                {
                    foreach (var log in logs.Where(l => _db.Find<Logs>(l.Id) == null))
                    {
                        _db.Insert(log);
                    }
                }
            }
            TraceLog.Debug(TAG, "Refreshed push logs from {0}", path);
            _lastRefresh = DateTime.UtcNow;
        }

        public IEnumerable<Logs> GetNewLogs()
        {
            return _db.Table<Logs>().Where(l => l.IsDeleted == false && l.IsRead == false);
        }

        /// <summary>
        /// Logs not deleted, newest first.
        /// </summary>
        public IEnumerable<Logs> GetLatestDescending()
        {
            return _db.Table<Logs>().Where(l => l.IsDeleted == false).OrderByDescending(l => l.DateSent).ThenByDescending(l => l.Id);
        }

        public Logs Get(int id)
        {
            return _db.Find<Logs>(id);
        }

        public void Update(Logs log)
        {
            lock (_lock)
            {
                _db.Update(log);
            }
        }

        public void MarkDeleted(int id)
        {
            lock (_lock)
            {
                _db.Execute("UPDATE Logs SET IsDeleted = ? WHERE Id = ?", true, id);
            }
        }

        public void DeleteAll()
        {
            lock (_lock)
            {
                _db.DeleteAll<Logs>();
            }
        }
    }
}
