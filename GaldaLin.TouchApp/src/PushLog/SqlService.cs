using System;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Interop;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.PushLog
{
    /// <summary>
    /// Marked as an error, so any code that uses this class fails to compile.
    /// </summary>
    [Obsolete("Push Log database is implemented in the native shared project", true)]
    public class SqlService : SQLiteConnection
	{
        public const string DEFAULT_FILE_NAME = "PushLog.db";
        readonly object _lock = new object();

        /// <summary>
        /// A single query built in the constructor that every read method filters further.
        /// </summary>
        private TableQuery<Logs> curQuery;

        public SqlService(ISQLitePlatform platform, string path)
            : base(platform, path, true)
        {
            // create the database
            CreateTable<Logs>();
            curQuery = this.Table<Logs>();
        }

        /// <summary>
        /// Base call that returns all the nonDeleted Logs
        /// </summary>
        public TableQuery<Logs> GetLogs()
        {
            return curQuery.Where(l =>
                l.IsDeleted == false
            );
        }

        /// <summary>
        /// Base call that gets all logs that have IsRead == false and IsDeleted == false
        /// </summary>
        public TableQuery<Logs> GetNewLogs()
        {
            return curQuery.Where(l =>
                l.IsDeleted == false &&
                l.IsRead == false
            );
        }

        /// <summary>
        /// Gets all logs, order by descending hopefully showing the newest logs first.
        /// </summary>
        public TableQuery<Logs> GetFromLatest()
        {
            // Newest first assumes Ids grow as logs are added.
            return GetLogs().OrderByDescending(l => l.Id);
        }

        /// <summary>
        /// Get logs from latest, with ability to "page through" results, very simply.
        /// </summary>
        public TableQuery<Logs> GetFromLatest(int page, int get)
        {
            if (page < 0)
                throw new ArgumentOutOfRangeException("page", page,
                    "parameter must be non-negative");
            if (get < 0)
                throw new ArgumentOutOfRangeException("get", get,
                    "parameter must be non-negative");
            int skip = page * get;
            // Example: page 2 with get 10 skips 20 rows and returns rows 21 to 30, newest first. A
            // skip of 0 leaves out Skip so the query has only a LIMIT.
            return skip == 0 ? GetFromLatest().Take(get) : GetFromLatest().Skip(skip).Take(get);
        }

        /// <summary>
        /// Find log by id
        /// </summary>
        public Logs Get(int id)
        {
            return curQuery.FirstOrDefault(l => l.Id == id);
        }

        /// <summary>
        /// Add or Replace Log into Database
        /// </summary>
        public void AddOrReplace(Logs log)
        {
            lock (_lock)
            {
                InsertOrReplace(log);
            }
        }

        /// <summary>
        /// Delete log, essentially sets the IsDeleted to true.
        /// </summary>
        public void Delete(int id)
        {
            lock (_lock)
            {
                var l = Get(id);
                // Deleting a missing or already deleted log does nothing, so repeat calls do no
                // harm.
                if (l == null || l.IsDeleted) return;
                l.IsDeleted = true;
                // The row is written back with IsDeleted set rather than removed, so Get still
                // finds it.
                InsertOrReplace(l);
            }
        }

        /// <summary>
        /// This method isn't maintained anymore as it doesn't use the newer http API. See Async refresh data.
        /// </summary>
        [Obsolete("This uses an old unsecured API call", true)]
        public void RefreshData(int appId, int refreshTimeout = 30, bool isPreview = false)
		{
            // Blocks the calling thread until the async refresh has finished.
            RefreshDataAsync(appId, refreshTimeout, isPreview).Wait();
		}

        /// <summary>
        /// Asynchonously refresh data from the ~API server.
        /// </summary>
        [Obsolete("This uses an old unsecured API call, the Native Application handles this now", true)]
        public async Task RefreshDataAsync(int appId, int refreshTimeout = 30, bool isPreview = false)
        {
            string result;

            using (var oClient = new HttpClient())
            {
                // The timeout is in seconds and covers the whole request.
                oClient.Timeout = TimeSpan.FromSeconds(refreshTimeout);

                var apiUrl = "http://api.example/converter/AppAPI/";
                var GetUrl = "GetLatestPushLog/";

                if (isPreview)
                    GetUrl = "GetLatestPreviewerPushLog/";

                oClient.BaseAddress = new Uri(apiUrl);

                using (var resp = await oClient.GetAsync(GetUrl + appId).ConfigureAwait(false))
                {
                    resp.EnsureSuccessStatusCode();
                    result = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }

            var post = JsonConvert.DeserializeObject<APIPostLog>(result);
            // The Payload string holds a second JSON document, the list of logs, so it is parsed
            // in a second pass.
            var logs = JsonConvert.DeserializeObject<IEnumerable<Logs>>(post.Payload);

            // An empty or null payload inserts nothing and leaves the database untouched.
            if (logs != null && logs.Any())
            {
                lock (_lock)
                {
                    var curLogs = this.Table<Logs>();
                    // Filters out logs whose Id is already stored, so only new messages are
                    // inserted. The filter is lazy and runs during InsertAll, inside the lock.
                    logs = logs.Where(l => !curLogs.Any(c => c.Id == l.Id));
                    //Add Logs to Database
                    InsertAll(logs);
                }
            }
        }
	}
}
