/*
 * Captures one server response to a cache request. The constructor records the request and final
 * URIs, the status and the headers, and for a 200 copies the body into a temporary file before the
 * response is disposed. Later calls decide what the cache does with it. AddOrUpdateFileMap stores
 * a new body or merges the headers into an existing entry. AddOrUpdateRedirect records a redirect
 * from the request URI to the response URI. DeleteTemporaryFile removes the temporary body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// One answer of the server to a cache request, with its body in a temporary file, and what the
    /// cache does with it.
    /// </summary>
    public class CacheResponse
    {
        const string TAG = "CacheResponse";
        TempCacheFile _body;
        readonly WebHeaderCollection _headers;
        /// <summary>
        /// Set at construction, so a stored entry's date is when the response was read, not when
        /// the map is updated.
        /// </summary>
        readonly DateTimeOffset _dateReceived = DateTimeOffset.UtcNow;

        public CacheResponse(Uri requestUri, HttpWebResponse response)
        {
            if (requestUri == null) throw new ArgumentNullException("requestUri");
            if (response == null) throw new ArgumentNullException("response");
            RequestUri = requestUri;
            ResponseUri = response.ResponseUri;
            StatusCode = response.StatusCode;
            _headers = response.Headers;
            // Only a 200 gets a body, so after a 304 or any other status _body stays null; the
            // headers were already kept above.
            using (response)
            {
                if (StatusCode == HttpStatusCode.OK)
                {
                    using (var stream = response.GetResponseStream())
                    {
                        // Blocks on the asynchronous copy because a constructor cannot await.
                        _body = TempCacheFile.CreateAsync(stream, false).GetAwaiter().GetResult();
                    }
                }
            }
        }

        public Uri RequestUri { get; private set; }
        public Uri ResponseUri { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }

        public bool WasRedirected
        {
            // Compares with UriComponentComparer.HttpRequestUrl; any difference means the server
            // answered from another address.
            get { return !UriComponentComparer.HttpRequestUrl.Equals(RequestUri, ResponseUri); }
        }

        /// <summary>
        /// A new file stores the body as a new cache file, mapped with its headers, in place of an
        /// older one; otherwise (a 304) the stored entry gets the new headers and date.
        /// </summary>
        public void AddOrUpdateFileMap(bool newFile)
        {
            var cache = Cache.Instance;
            IFileData old;
            // The entry is looked up by ResponseUri, the final address, so a redirected answer
            // updates the target's entry.
            cache.ResponseFileMap.TryGetValue(ResponseUri, out old);

            if (newFile)
            {
                // Without a body (any status but 200) there is nothing new to store.
                if (_body == null) return;
                string path;
                using (var stream = File.OpenRead(_body.FilePath))
                {
                    path = cache.CreateNewCacheFile(ResponseUri, stream);
                }
                // AlwaysUpdate carries over from an old entry; a first entry gets false.
                cache.ResponseFileMap[ResponseUri] = new FileData(path, ResponseUri, _headers, _dateReceived, old != null && old.AlwaysUpdate);
                // The old file is deleted only after the map points to the new path, and never
                // when the cache reused the same path.
                if (old != null && old.Path != path)
                {
                    DeleteCacheFile(old.Path);
                }
                return;
            }

            if (old == null) return;
            // Old headers are copied with FileData.HEADER_COMPARER, so a new header replaces any
            // old one that comparer treats as the same name. For example, old ETag and Date plus a
            // new Date keep the old ETag and the new Date.
            var headers = old.Headers.ToDictionary(h => h.Key, h => h.Value, FileData.HEADER_COMPARER);
            foreach (string name in _headers.AllKeys)
            {
                headers[name] = _headers[name];
            }
            cache.ResponseFileMap[ResponseUri] = new FileData(old.Path, ResponseUri, headers, _dateReceived, old.AlwaysUpdate);
        }

        public void AddOrUpdateRedirect()
        {
            Cache.Instance.RequestResponseMap[RequestUri] = SpecialResponse.RedirectResponse(RequestUri, ResponseUri);
        }

        public void DeleteTemporaryFile()
        {
            if (_body != null)
            {
                _body.DeleteFile();
                _body = null;
            }
        }

        static void DeleteCacheFile(string relPath)
        {
            try
            {
                File.Delete(Path.Combine(Cache.CachePath, relPath));
            }
            catch (IOException x)
            {
                // A failed delete is only logged, because the map already points to the new file.
                TraceLog.Warn(TAG, "Could not delete replaced cache file {0}: {1}", relPath, x.Message);
            }
        }
    }
}
