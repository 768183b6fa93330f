using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// A cached response body on disk, with the metadata needed to replay it offline.
    /// </summary>
    public interface IFileData : IEquatable<IFileData>
    {
        CacheInfo CacheInfo { get; }

        string ContentType { get; }

        IReadOnlyDictionary<string, string> Headers { get; }
        string Path { get; }
        Uri ResponseUri { get; }


        /// <summary>
        /// Date that the file was retrieved from the server
        /// </summary>
        DateTimeOffset DateRetrieved { get; }

        /// <summary>
        /// Should this file be pulled from the server every single request to get the latest version
        /// </summary>
        bool AlwaysUpdate { get; }

        /// <summary>
        /// Drops the cache metadata while the file entry itself stays.
        /// </summary>
        void ClearCacheInfo();
    }

    /// <summary>
    /// Captures the result of a HTTP Status code >= 300 from the server, 304 is stored as a regular file
    /// </summary>
    public enum SpecialResponseType
    {
        None = 0,
        Other,
        Redirect,
        BadRequest,
        NotFound,
        ServerError,
        Gone,
        /// <summary>
        /// A virtual request/response mapping to mimic a seamless request for a canonical URI
        /// </summary>
        Canonical
    }

    /// <summary>
    /// Captures headers etags for 200 only
    /// </summary>
    public interface IRequestResponseFileMapping
    {
        /// <summary>
        /// Keyed by request URI: the first map holds non-200 outcomes, the second the stored file
        /// for a 200.
        /// </summary>
        IDictionary<Uri, SpecialResponse> RequestResponseMap { get; }
        IDictionary<Uri, IFileData> ResponseFileMap { get; }
    }
}
