/*
 * Tests how CacheInfo judges the HTTP caching headers of a stored response: a freshness lifetime
 * from max-age, from Expires or from a heuristic, cacheability from directives, age, and the
 * headers used for revalidation. Each case builds a FileData received at the fixed time Received
 * and reads its CacheInfo.
 */
using System;
using System.Collections.Generic;
using GaldaLin.TouchApp;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class CacheInfoTests
    {
        static readonly DateTimeOffset Received = new DateTimeOffset(2026, 12, 1, 12, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Takes header names and values in alternating order; an odd count throws on the missing
        /// value.
        /// </summary>
        static CacheInfo Info(params string[] headers)
        {
            var dict = new Dictionary<string, string>();
            for (int i = 0; i < headers.Length; i += 2)
                dict[headers[i]] = headers[i + 1];
            return new FileData("a.dat", new Uri("http://h/a"), dict, Received).CacheInfo;
        }

        [Fact]
        public void MaxAgeSetsTheFreshnessLifetime()
        {
            var info = Info("Cache-Control", "public, max-age=600");

            Assert.True(info.IsCacheable);
            Assert.Equal(600, info.FreshnessTime);
            // The response is fresh one second before its 600-second lifetime ends and stale one
            // second after.
            Assert.True(info.IsFreshAtDateTime(Received.AddSeconds(599)));
            Assert.False(info.IsFreshAtDateTime(Received.AddSeconds(601)));
        }

        [Fact]
        public void ExpiresCountsFromTheDateHeader()
        {
            var info = Info("Date", "Tue, 01 Dec 2026 11:00:00 GMT", "Expires", "Tue, 01 Dec 2026 12:00:00 GMT");

            // Expires minus Date gives 3600 seconds, taken from the headers and not generated.
            Assert.Equal(3600, info.FreshnessTime);
            Assert.False(info.GeneratedFreshnessTime);
            // The Date header lags receipt by an hour, so the response is already an hour old.
            Assert.False(info.IsFreshAtDateTime(Received));
        }

        [Fact]
        public void AnUnreadableExpiresIsNeverFresh()
        {
            // An Expires of 0 cannot be read as a date and gives a negative lifetime, so the
            // response is never fresh.
            var info = Info("Date", "Tue, 01 Dec 2026 12:00:00 GMT", "Expires", "0");

            Assert.False(info.IsFresh);
            Assert.True(info.FreshnessTime < 0);
        }

        [Theory]
        [InlineData("Cache-Control", "no-cache", false, false)]
        [InlineData("Cache-Control", "no-store", false, false)]
        [InlineData("Cache-Control", "no-store, max-age=600", false, false)]
        [InlineData("Cache-Control", "no-cache, public", false, false)]
        [InlineData("Cache-Control", "private", true, true)]
        [InlineData("Cache-Control", "no-cache=\"Set-Cookie\"", true, false)]
        [InlineData("Pragma", "no-cache", false, false)]
        public void DirectivesDecideCacheability(string header, string value, bool cacheable, bool isPrivate)
        {
            var info = Info(header, value);

            Assert.Equal(cacheable, info.IsCacheable);
            Assert.Equal(isPrivate, info.IsPrivate);
        }

        [Fact]
        public void TheAgeHeaderAddsToTheAge()
        {
            var info = Info("Cache-Control", "max-age=60", "Age", "100");

            // At receipt the age already equals the Age header's 100 seconds, past the 60-second
            // max-age.
            Assert.Equal(100, info.AgeAtDateTime(Received));
            Assert.False(info.IsFreshAtDateTime(Received));
        }

        [Fact]
        public void WithoutLifetimeAQuarterOfTheTimeSinceModificationIsUsed()
        {
            var modified = Info("Last-Modified", "Tue, 01 Dec 2026 08:00:00 GMT");
            var plain = Info("Content-Type", "text/html");

            Assert.True(modified.GeneratedFreshnessTime);
            // Last-Modified lies four hours before receipt, and 14400 seconds / 4 = 3600.
            Assert.Equal(3600, modified.FreshnessTime);
            // With no dating header at all, the lifetime falls back to a fixed 86340 seconds.
            Assert.Equal(86340, plain.FreshnessTime);
        }

        [Fact]
        public void RevalidationHeadersComeFromTheValidators()
        {
            var info = Info("ETag", "\"v1\"", "Last-Modified", "Tue, 01 Dec 2026 08:00:00 GMT");

            var headers = info.MakeRevalidationHeaders();

            // The ETag becomes If-None-Match, and Last-Modified is copied unchanged into
            // If-Modified-Since.
            Assert.Equal("\"v1\"", headers["If-None-Match"]);
            Assert.Equal("Tue, 01 Dec 2026 08:00:00 GMT", headers["If-Modified-Since"]);
            // With no validator there is nothing to revalidate with, so null comes back instead of
            // an empty set.
            Assert.Null(Info("Content-Type", "text/html").MakeRevalidationHeaders());
        }
    }
}
