/*
 * Applies one fetched CacheResponse to the shared Cache.Instance maps according to its HTTP
 * status. A direct 404 or 410 marks the entry gone and deletes its file, 304 and 200 replies
 * refresh the file map, and a redirected 200 replaces the old entries. Once a response, or a null
 * one, has been handled without an exception, later calls on the same instance do nothing.
 */
using System;
using System.Net.Cache;
using System.IO;
using System.Net;

namespace GaldaLin.TouchApp.Viewer
{
    public class CacheRequest : BaseCacheRequest
    {
        const string TAG = "CacheRequest";
        /// <summary>
        /// Non-null until the first response has been handled, so it serves as the handled flag.
        /// </summary>
        Uri cacheUri;

        public CacheRequest(Uri requestUri)
            : base(requestUri)
        {
            cacheUri = requestUri;
        }

        public override void HandleResponseSync(CacheResponse response)
        {
            if (cacheUri == null)
            {
                return;
            }
            if (response == null)
            {
                // A null response means the fetch failed; the cache stays unchanged, but the
                // request still counts as handled.
                cacheUri = null;
                return;
            }

            var cache = Cache.Instance;
            try
            {
                switch (response.StatusCode)
                {
                    // 204 and 400 replies leave the cache as it is.
                    case System.Net.HttpStatusCode.NoContent:
                    case System.Net.HttpStatusCode.BadRequest:
                        break;
                    case HttpStatusCode.NotFound:
                    case HttpStatusCode.Gone:
                        // A 404 or 410 reached through a redirect leaves the cache unchanged.
                        if (response.WasRedirected == false)
                        {
                            // The Gone marker only replaces an existing entry; no entry is added
                            // for an unknown URI.
                            if (cache.RequestResponseMap.ContainsKey(response.RequestUri))
                            {
                                cache.RequestResponseMap[response.RequestUri] = new SpecialResponse(response.RequestUri, SpecialResponseType.Gone);
                            }
                            IFileData oldFData;
                            if (cache.ResponseFileMap.TryRemove(response.RequestUri, out oldFData))
                            {
                                try
                                {
                                    // An IOException while deleting is ignored, and by this point
                                    // the record has already been removed from the map.
                                    File.Delete(Path.Combine(Cache.CachePath, oldFData.Path));
                                }
                                catch (IOException)
                                {
                                }
                            }
                        }
                        break;
                    case HttpStatusCode.NotModified:
                        response.AddOrUpdateFileMap(false);//new redirect is updated if needed
                        break;
                    case HttpStatusCode.OK:
                        if (response.WasRedirected == true)
                        {

                            IFileData oldFData = null;
                            // The old file record for the requested URI and the redirect entry
                            // keyed by the response URI are removed before the new entries are
                            // added.
                            cache.ResponseFileMap.TryRemove(response.RequestUri, out oldFData);
                            SpecialResponse oldRedirect;
                            cache.RequestResponseMap.TryRemove(response.ResponseUri, out oldRedirect);

                            response.AddOrUpdateRedirect();
                            response.AddOrUpdateFileMap(true); //new redirect is updated if needed

                            // The old file is deleted only after the new mapping is in place.
                            if (oldFData != null)
                            {
                                try
                                {
                                    File.Delete(Path.Combine(Cache.CachePath, oldFData.Path));
                                }catch(IOException)
                                {
                                }
                            }
                        }
                        else
                        {
                            SpecialResponse redirect;
                            // A plain 200 drops any special entry for this URI, such as an earlier
                            // Gone marker.
                            cache.RequestResponseMap.TryRemove(response.RequestUri, out redirect);
                            response.AddOrUpdateFileMap(true); //new redirect is updated if needed
                        }
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                // The temporary download is deleted on every path, even when a case throws. A
                // throw then skips the line below and leaves the request unhandled.
                response.DeleteTemporaryFile();
            }

            cacheUri = null;
        }


    }
}
