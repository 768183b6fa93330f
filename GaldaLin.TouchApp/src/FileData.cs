using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

using GaldaLin.TouchApp.MiscExtensions;
using GaldaLin.TouchApp.CollectionExtensions;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// A class that represents the "data" portion for a <see cref="T:IFileStorage"/> entry.
    /// </summary>
    public class FileData : IFileData, IEquatable<IFileData>
    {
        /// <summary>
        /// Header names are compared case-insensitively, so "content-type" and "Content-Type" are
        /// the same key.
        /// </summary>
        public static readonly StringComparer HEADER_COMPARER = StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// The absolute file path for this file.
        /// </summary>
        public virtual string Path { get; protected set; }

        /// <summary>
        /// The actual uri for the data.
        /// </summary>
        public virtual Uri ResponseUri { get; protected set; }
        
        /// <summary>
        /// The mime type for the stored content.
        /// </summary>
        public virtual string ContentType
        {
            get
            {
                string val;
                if (Headers.TryGetValue("Content-Type", out val))
                {
                    return val;
                }
                return null;
            }
        }
        
        protected CacheInfo mCacheInfo;
        /// <summary>
        /// A info object useful for determining whether the item stored is
        /// still "fresh" at any given point in time if it has cache control
        /// headers.
        /// </summary>
        public virtual CacheInfo CacheInfo
        {
            get
            {
                if (mCacheInfo == null)
                {
                    // This is built lazily from the current headers and cached. Call
                    // ClearCacheInfo to make it recompute.
                    mCacheInfo = new CacheInfo(this);
                }
                return mCacheInfo;
            }
        }

        /// <summary>
        /// A <c>Dictionary</c> of key/value pair metadata for the data.
        /// </summary>
        /// <value>The headers.</value>
        public virtual IReadOnlyDictionary<string, string> Headers { get; protected set; }

        /// <summary>
        /// The date/timestamp for when this item was created.
        /// </summary>
        public virtual DateTimeOffset DateRetrieved { get; protected set; }

        /// <summary>
        /// Indicates whether this FileData instance represents content which
        /// should always be retrieved (prevents zombified offline behavior).
        /// </summary>
        public virtual bool AlwaysUpdate { get; set; }

        /// <summary>
        /// Dummy checking constructor.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="responseUri">Response uri.</param>
        /// <param name="dateRetrieved">Date retrieved.</param>
        /// <param name="alwaysUpdate">If set to <c>true</c> always update.</param>
        FileData(string path, Uri responseUri, DateTimeOffset? dateRetrieved = null, bool alwaysUpdate = false)
        {
            // Every public constructor chains here, so path and responseUri are always validated
            // before headers are read.
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentOutOfRangeException("path", "path must not be null, empty or whitespace");
            if (responseUri == null)
                throw new ArgumentNullException("responseUri");
            if (responseUri.IsAbsoluteUri == false)
                throw new ArgumentOutOfRangeException("responseUri", "responseUri must be an absolute uri");

            Path = path;
            ResponseUri = responseUri;
            DateRetrieved = dateRetrieved ?? DateTimeOffset.UtcNow;
            AlwaysUpdate = alwaysUpdate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileData"/> class.
        /// </summary>
        /// <param name="path">The local filesystem path for the item to be stored.</param>
        /// <param name="responseUri">The remote <see cref="Uri"/> for the content.</param>
        /// <param name="dateRetrieved">The new <c>DateTime</c> for the item to be stored.</param>
        /// <param name="headers"><c>Dictionary</c> of request headers for the item to be stored.</param>
        /// <param name="alwaysUpdate">If set to <c>true</c> always update.</param>
        public FileData(string path, Uri responseUri, WebHeaderCollection headers,
                              DateTimeOffset? dateRetrieved = null, bool alwaysUpdate = false) :
            this(path, responseUri, dateRetrieved, alwaysUpdate)
        {
            if (headers == null)
                throw new ArgumentNullException("headers");
            Headers = MapWebHeaders(headers);
        }

        public FileData(string path, Uri responseUri, IDictionary<string, string> headers,
                              DateTimeOffset? dateRetrieved = null, bool alwaysUpdate = false) :
            this(path, responseUri, dateRetrieved, alwaysUpdate)
        {
            if (headers == null)
                throw new ArgumentNullException("headers");
            Headers = MapHeaders(headers);
        }

        public FileData(string path, IReadOnlyDictionary<string, string> headers, Uri responseUri,
                              DateTimeOffset? dateRetrieved = null, bool alwaysUpdate = false) :
            this(path, responseUri, dateRetrieved, alwaysUpdate)
        {
            if (headers == null)
                throw new ArgumentNullException("headers");
            Headers = MapHeaders(headers);
        }

        /// <summary>
        /// Clones an existing FileData object.
        /// </summary>
        /// <param name="fData">The existing FileData to copy.</param>
        public FileData(IFileData fData) :
            this(fData.Path, fData.Headers, fData.ResponseUri, fData.DateRetrieved, fData.AlwaysUpdate)
        { }

        public void ClearCacheInfo()
        {
            mCacheInfo = null;
        }

        protected virtual IReadOnlyDictionary<string, string> MapHeaders(IReadOnlyDictionary<string, string> headers)
        {
            if (headers == null || headers.Count == 0)
            {
                return new Dictionary<string, string>(HEADER_COMPARER);
            }

            // if the type is also a mutable dictionary, map it as one.
            if (headers is IDictionary<string, string>)
            {
                return MapHeaders(headers as IDictionary<string, string>);
            }

            // ToDictionary throws if two keys differ only by case, because the comparer is
            // case-insensitive.
            return MapHeadersInternal(headers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, HEADER_COMPARER)); 
        }

        protected virtual IReadOnlyDictionary<string, string> MapHeaders(IDictionary<string, string> headers)
        {
            if (headers == null || headers.Count == 0)
            {
                return new Dictionary<string, string>(HEADER_COMPARER);
            }
            return MapHeadersInternal(new Dictionary<string, string>(headers, HEADER_COMPARER));
        }

        private IReadOnlyDictionary<string, string> MapHeadersInternal(Dictionary<string, string> headerDict)
        {
            if (headerDict == null)
            {
                return new Dictionary<string, string>(HEADER_COMPARER);
            }
            // strip out hop-by-hop headers
            var remove_headers = CacheInfo.DEFAULT_HopByHop_Headers.ToList();
            // and strip out headers defined in connection header
            if (headerDict.TryGetValue("Connection", out var connHead) && (connHead != null))
            {
                // Connection lists further per-connection header names. For example, "Connection:
                // close, X-Foo" also removes X-Foo.
                remove_headers.AddRange(connHead.Split(',').Select(h => h.Trim()));
            }

            // try to remove anything on the remove_headers list
            foreach (var r in remove_headers)
            {
                // Removing a key that is not present is a no-op, so names in the list need not
                // exist.
                headerDict.Remove(r);
            }

            return headerDict;
        }

        protected virtual IReadOnlyDictionary<string, string> MapWebHeaders(WebHeaderCollection webHeaders)
        {
            var headerDict = new Dictionary<string, string>(HEADER_COMPARER);

            if (webHeaders == null || webHeaders.Count == 0)
            {
                return headerDict;
            }

            // strip out hop-by-hop headers
            foreach (string headerKey in webHeaders.AllKeys)
            {
                // Hop-by-hop names are skipped in any letter case.
                if (CacheInfo.DEFAULT_HopByHop_Headers.Contains(headerKey, HEADER_COMPARER)) continue;

                var headerVal = webHeaders[headerKey];
                if (headerVal != null)
                {
                    headerDict[headerKey] = headerVal;
                }
            }

            // and strip out headers defined in connection header
            var connHead = webHeaders["Connection"];
            if (connHead == null) return headerDict;

            foreach (var r in connHead.Split(','))
            {
                headerDict.Remove(r.Trim());
            }
            return headerDict;
        }

        public override int GetHashCode()
        {
            // Headers contributes only its count, so FileData with equal header contents hash
            // alike, as Equals compares the contents.
            return 0xF21 ^ Path.GetHashCode()
                          ^ ResponseUri.GetHashCode().RotateBitsLeft(2)
                          ^ DateRetrieved.GetHashCode().RotateBitsLeft(4)
                          ^ Headers.Count.RotateBitsLeft(6);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (Object.ReferenceEquals(this, obj))
                return true;
            return Equals(obj as IFileData);
        }

        public virtual bool Equals(IFileData other)
        {
            if (other == null)
                return false;
            if (Object.ReferenceEquals(this, other))
                return true;

            return (Path == other.Path && ResponseUri == other.ResponseUri &&
                    DateRetrieved == other.DateRetrieved && Headers.Count == other.Headers.Count &&
                    Headers.All(h => other.Headers.TryGetValue(h.Key, out var v) && v == h.Value));
        }

        public override string ToString()
        {
            return String.Format("<{0} uri:{1}>", this.GetType().Name, this.ResponseUri);
        }
    }
}
