using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GaldaLin.TouchApp.MiscExtensions;
using GaldaLin.TouchApp.CollectionExtensions;

using StringBuilder = System.Text.StringBuilder;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// Holds the caching state parsed from one response's headers. All durations are in seconds,
    /// and the age and freshness math follows the RFC 2616 formulas.
    /// </summary>
    public class CacheInfo
    {
        /// <summary>
        /// These headers apply to a single connection only, so they are stripped before stored
        /// headers are kept.
        /// </summary>
        public static readonly string[] DEFAULT_HopByHop_Headers = new string[] { "Connection", "Keep-Alive",
            "Proxy-Authenticate", "Proxy-Authorization", "TE", "Trailers", "Transfer-Encoding", "Upgrade" };
        /// <summary>
        /// This caps a heuristic freshness lifetime just under one day: 86400 - 60 = 86340 seconds.
        /// </summary>
        protected static readonly double MAX_GENERATED_FRESHNESS = (TimeSpan.FromHours(24) - TimeSpan.FromMinutes(1)).TotalSeconds;

        public virtual bool IsCacheable { get; protected set; }
        public virtual bool IsPrivate { get; protected set; }

        public virtual bool MustRevalidate { get; protected set; }
        protected bool mProxyRevalidate;
        /// <summary>
        /// must-revalidate implies proxy-revalidate, so this is true when either directive was
        /// seen.
        /// </summary>
        public virtual bool ProxyRevalidate { get { return (MustRevalidate || mProxyRevalidate); } }

        public virtual DateTimeOffset? ExpireDate { get; protected set; }
        public virtual DateTimeOffset? LastModified { get; protected set; }
        public virtual bool GeneratedFreshnessTime { get; protected set; }
        /// <summary>
        /// double.MinValue means no max-age directive was seen. SetFreshnessTime tests this with
        /// MaxAge &gt;= 0, so a parsed max-age=0 still counts as provided.
        /// </summary>
        public virtual double MaxAge { get; protected set; }

        public virtual string ETag { get; protected set; }

        /// <summary>
        /// This matches one Cache-Control directive, optionally followed by a token or quoted
        /// value, up to a comma or the end. Quoted values keep their quotes in the value group.
        /// </summary>
        protected static readonly System.Text.RegularExpressions.Regex CacheControlRegex =
                                new System.Text.RegularExpressions.Regex(@"\s*(?<directive>[^()<>@,;:\\""/\[\]?={}\s]+)(?:\s*=\s*(?<value>[^()<>@,;:\\""/\[\]?={}\s]+|""[^""]*""))?\s*(?:,|$)");

        /// <summary>
        /// Specified via standard HTTP header. This is the Age attribute of the response,
        /// and depending on proxy/cache implementation may not be defined or incremented.
        /// </summary>
        /// <remarks>
        /// This should only be set by user if the header values were not set during parsing.
        /// </remarks>
        protected double mAgeHeaderValue;
        public virtual double AgeHeaderValue
        {
            get { return mAgeHeaderValue; }
            set
            {
                // A negative Age is clamped to 0 so it can never reduce the corrected age.
                if (value < 0)
                {
                    mAgeHeaderValue = 0;
                }
                else
                {
                    mAgeHeaderValue = value;
                }
            }
        }
        public virtual DateTimeOffset? DateHeader { get; set; }
        public virtual DateTimeOffset DateReceived { get; set; }
        public virtual double ResponseDelaySeconds { get; set; }

        public virtual double CurrentAge { get { return AgeAtDateTime(DateTimeOffset.UtcNow); } }
        public virtual double FreshnessTime { get; protected set; }
        public virtual bool IsFresh
        {
            get
            {
                // A zero or negative lifetime is stale at any time. This covers the
                // double.MinValue lifetime set for an unparseable Expires.
                if (FreshnessTime <= 0) return false;
                return IsFreshAtDateTime(DateTimeOffset.UtcNow);
            }
        }

        protected CacheInfo()
        {
            SetDefaults();
        }

        /// <summary>
        /// Parsing reads DateReceived through SetFreshnessTime, so DateReceived must be assigned
        /// before ParseHeaders runs.
        /// </summary>
        public CacheInfo(IReadOnlyDictionary<string, string> headers, DateTimeOffset dateReceived)
            : this()
        {
            DateReceived = dateReceived;

            ParseHeaders(headers);
        }

        public CacheInfo(DateTimeOffset dateReceived, IDictionary<string, string> headers)
            : this()
        {
            DateReceived = dateReceived;

            ParseHeaders(headers);
        }

        public CacheInfo(IFileData fdata)
            : this(fdata.Headers, fdata.DateRetrieved)
        { }


        public virtual IDictionary<string, string> MakeRevalidationHeaders()
        {
            // This returns null only when neither validator is present. An ETag that is empty or
            // whitespace still yields an empty dictionary rather than null.
            if (ETag == null && !LastModified.HasValue) return null;

            var revalHeaders = new Dictionary<string, string>();
            if (!String.IsNullOrWhiteSpace(ETag))
            {
                revalHeaders["If-None-Match"] = ETag;
            }
            if (LastModified.HasValue)
            {
                // The "r" format writes an RFC 1123 date, for example "Tue, 01 Mar 2016 12:00:00
                // GMT", which is what If-Modified-Since expects.
                revalHeaders["If-Modified-Since"] = LastModified.Value.ToString("r");
            }
            return revalHeaders;
        }

        /// <summary>
        /// Existing entries with the same names in headers are overwritten. Other entries are left
        /// untouched.
        /// </summary>
        public virtual void SetRevalidationHeaders(IDictionary<string, string> headers)
        {
            var revalHeaders = this.MakeRevalidationHeaders();
            if (revalHeaders == null) return;

            foreach (var nameVal in revalHeaders)
            {
                headers[nameVal.Key] = nameVal.Value;
            }
        }

        /// <summary>
        /// Calculate the current age (as per RFC2616-3.2.3) of the content
        /// that this CacheInfo is associated with at the given time.
        /// </summary>
        /// <returns>The age, in seconds, of the content at the given time.</returns>
        /// <param name="date">Date.</param>
        public virtual double AgeAtDateTime(DateTimeOffset date)
        {
            // The apparent age is how far the Date header lags behind receipt, floored at 0. With
            // no Date header it is 0.
            var apparentAge = Math.Max(0, (this.DateReceived - (this.DateHeader ?? DateReceived)).TotalSeconds);
            // The response delay is added on top of the larger of the apparent age and the Age
            // header. For example, apparent 5, Age 30 and delay 2 give 32.
            var correctedAge = Math.Max(apparentAge, AgeHeaderValue) + Math.Max(0, ResponseDelaySeconds);
            // A date earlier than DateReceived gives a negative resident time, which lowers the
            // result.
            var residentTime = (date - this.DateReceived).TotalSeconds;

            return correctedAge + residentTime;
        }

        /// <summary>
        /// Check if our calculated age for the content that this
        /// CacheInfo is associated with is less than the freshness lifetime 
        /// at the given time.
        /// 
        /// This is basically the result of the isFresh() method described in 
        /// RFC2616-13.2.3 if we let currentAge be the value of the age argument
        /// and freshness_lifetime be our FreshTime property
        /// </summary>
        /// <returns><c>true</c>, if considered fresh at the given date/time, <c>false</c> otherwise.</returns>
        /// <param name="date">Date.</param>
        public virtual bool IsFreshAtDateTime(DateTimeOffset date)
        {
            return (FreshnessTime > AgeAtDateTime(date));
        }

        /// <summary>
        /// Sets the defaults.
        /// </summary>
        protected virtual void SetDefaults()
        {
            // default to generally cacheable
            IsCacheable = true;
            // default to public data
            IsPrivate = false;

            this.MustRevalidate = false;
            this.mProxyRevalidate = false;

            this.ExpireDate = null;
            this.LastModified = null;

            // This sentinel marks max-age as absent. Any value >= 0 means it was supplied.
            this.MaxAge = double.MinValue;

            this.ETag = null;

            this.AgeHeaderValue = 0;
            this.DateHeader = null;
            this.ResponseDelaySeconds = 0;

            this.FreshnessTime = 0;
            this.GeneratedFreshnessTime = false;
        }

        protected void ParseHeaders(IDictionary<string, string> headers)
        {
            if (headers == null)
            {
                SetFreshnessTime();
                return;
            }
            // Ordering is required here: the IReadOnlyDictionary overload does the real parsing,
            // and with no headers only a default freshness is computed.
            ParseHeaders(headers.AsReadonly());
        }

        protected virtual void ParseHeaders(IReadOnlyDictionary<string, string> headers)
        {
            //check arguments
            if (headers == null || headers.Count == 0)
            {
                SetFreshnessTime();
                return;
            }

            string val;
            // Each field is reset before lookup so that re-parsing never keeps values from an
            // earlier header set.
            ExpireDate = null;
            if (headers.TryGetValue("Expires", out val))
            {
                ParseExpiresHeader(val);
            }

            if (headers.TryGetValue("Pragma", out val))
            {
                ParsePragmaHeader(val);
            }

            LastModified = null;
            if (headers.TryGetValue("Last-Modified", out val))
            {
                ParseLastModifiedHeader(val);
            }

            ETag = null;
            if (headers.TryGetValue("ETag", out val))
            {
                ETag = val;
            }

            DateHeader = null;
            if (headers.TryGetValue("Date", out val))
            {
                ParseDateHeader(val);
            }

            AgeHeaderValue = 0;
            // A non-integer Age is ignored and leaves the value at 0.
            if ((headers.TryGetValue("Age", out val)) &&
                (int.TryParse(val, out int ageVal)))
            {
                AgeHeaderValue = ageVal;
            }

            if (headers.TryGetValue("Cache-Control", out val))
            {
                ParseCacheControlHeader(val);
            }

            // This must run after all parsing, because it combines MaxAge, Expires, Date and
            // Last-Modified.
            SetFreshnessTime();
        }

        protected virtual void ParseExpiresHeader(string headerVal)
        {
            IsCacheable = true;
            if (String.IsNullOrWhiteSpace(headerVal))
            {
                // An empty or unparseable Expires is stored as MinValue. SetFreshnessTime reads
                // that as already expired.
                ExpireDate = DateTimeOffset.MinValue;
                return;
            }

            if (DateTimeOffset.TryParseExact(headerVal, "r",
                      System.Globalization.DateTimeFormatInfo.InvariantInfo,
                      System.Globalization.DateTimeStyles.None,
                      out var expires))
            {
                ExpireDate = expires;
            }
            else
            {
                ExpireDate = DateTimeOffset.MinValue;
            }
        }

        protected virtual void ParsePragmaHeader(string headerVal)
        {
            if (String.IsNullOrWhiteSpace(headerVal)) return;
            var dirs = headerVal.Split(',');
            // Directives are compared without trimming, so "no-cache" is recognised only when it
            // has no surrounding spaces.
            if (dirs.Contains("no-cache")) IsCacheable = false;
        }

        protected virtual void ParseLastModifiedHeader(string headerVal)
        {
            if (String.IsNullOrWhiteSpace(headerVal)) return;

            if (DateTimeOffset.TryParseExact(headerVal, "r",
                      System.Globalization.DateTimeFormatInfo.InvariantInfo,
                      System.Globalization.DateTimeStyles.None,
                      out var lastRetrieved))
            {
                LastModified = lastRetrieved;
            }
        }

        protected virtual void ParseDateHeader(string headerVal)
        {
            if (String.IsNullOrWhiteSpace(headerVal)) return;

            if (DateTimeOffset.TryParseExact(headerVal, "r",
                      System.Globalization.DateTimeFormatInfo.InvariantInfo,
                      System.Globalization.DateTimeStyles.None,
                      out var headerDate))
            {
                DateHeader = headerDate;
            }
        }

        protected virtual void ParseCacheControlHeader(string headerVal)
        {
            if (String.IsNullOrWhiteSpace(headerVal)) return;

            var cacheInfos = CacheControlRegex.Matches(headerVal);
            // no-store, or no-cache without a field list, forbids caching whatever other directive
            // follows it in the header.
            var forbidsCaching = false;
            foreach (System.Text.RegularExpressions.Match ci in cacheInfos)
            {
                if (ci.Success == false) continue;
                switch (ci.Groups["directive"].Value.ToLowerInvariant())
                {
                    case "no-cache":
                        // No groups?  No-cache else not
                        if (!ci.Groups["value"].Success)
                            forbidsCaching = true;
                        break;
                    case "no-store":
                        // no caching
                        forbidsCaching = true;
                        break;
                    case "must-revalidate":
                        // server should be asked to revalidate
                        MustRevalidate = true;
                        break;
                    case "proxy-revalidate":
                        mProxyRevalidate = true;
                        break;
                    case "public":
                        // completely public
                        IsPrivate = false;
                        IsCacheable = true;
                        break;
                    case "private":
                        // Private to the user agent (us)
                        if (!ci.Groups["value"].Success)
                            IsPrivate = true;
                        // Some may say private data is cacheable...
                        IsCacheable = true;
                        break;
                    case "max-age":
                        // check for group value
                        if (ci.Groups["value"].Success == false) continue;
                        // in spec, max-age in seconds
                        if (long.TryParse(ci.Groups["value"].Value, out long maxAgeSeconds))
                        {
                            MaxAge = maxAgeSeconds;
                            IsCacheable = true;
                        }
                        break;
                    default: break;
                }
            }
            if (forbidsCaching) IsCacheable = false;
        }

        protected virtual void SetFreshnessTime()
        {
            GeneratedFreshnessTime = false;
            // Max-Age takes precedence if provided
            if (MaxAge >= 0)
            {
                FreshnessTime = MaxAge;
                return;
            }
            // we'll calculate the max-age we want if not provided (only supporting
            // very basic hueristic as defined in RFC2616

            // If neither last-modified nor expire, just calculate expiration
            //   from arrival time, otherwise, first check for an expire time
            // as expire or Cache-Control take precedence over calculated
            // based on lastModified
            if (ExpireDate.HasValue)
            {
                // if rediculous expire date, used in responses to tell client to
                // not cache content
                if (ExpireDate.Value == DateTimeOffset.MinValue)
                {
                    FreshnessTime = double.MinValue;
                }
                else
                {
                    // For example, Expires 3600 seconds after Date gives a lifetime of 3600. An
                    // Expires earlier than Date gives a negative lifetime, which is never fresh.
                    // Without a Date header the lifetime counts from receipt.
                    FreshnessTime = (ExpireDate.Value - (DateHeader ?? DateReceived)).TotalSeconds;
                }
                return;
            }
            GeneratedFreshnessTime = true;

            var initFreshnessTime = MAX_GENERATED_FRESHNESS;
            if (LastModified != null)
            {
                // The heuristic is a quarter of the time since last modification, capped at 86340.
                // For example, content modified 4 hours before receipt gets 3600 seconds.
                initFreshnessTime = Math.Min((DateReceived - this.LastModified.Value).TotalSeconds * 0.25, initFreshnessTime);
            }
            FreshnessTime = initFreshnessTime;
        }
    }
}
