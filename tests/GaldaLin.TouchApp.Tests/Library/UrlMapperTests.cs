/*
 * Checks that `UrlMapper` follows redirect entries to a stored file, and that it turns addresses
 * into file paths relative to the page that links to them. `MapURL` walks the chain in
 * `RequestResponseMap`, `MapURLToFileData` looks the end address up in `ResponseFileMap`, and
 * `MapURLToFile` also resolves relative links. `UriComponentComparer.HttpRequestUrl` decides which
 * addresses count as the same request.
 */
using System;
using System.Collections.Generic;
using GaldaLin.TouchApp;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class UrlMapperTests
    {
        /// <summary>
        /// `A` redirects to `B` and `B` to `C`, so `A` takes two hops to reach `C`.
        /// </summary>
        static readonly Uri A = new Uri("http://h/a"), B = new Uri("http://h/b"), C = new Uri("http://h/pages/c.html");

        /// <summary>
        /// A fresh mapper for each test, so one test's changes to the maps don't reach another.
        /// </summary>
        static UrlMapper Mapper()
        {
            var mapper = new UrlMapper();
            mapper.RequestResponseMap[A] = SpecialResponse.RedirectResponse(A, B);
            mapper.RequestResponseMap[B] = SpecialResponse.RedirectResponse(B, C);
            mapper.ResponseFileMap[C] = new FileData("cache/pages/c.dat", C, new Dictionary<string, string>());
            mapper.ResponseFileMap[new Uri("http://h/img/d.png")] = new FileData("cache/img/d.dat", new Uri("http://h/img/d.png"), new Dictionary<string, string>());
            return mapper;
        }

        [Fact]
        public void RedirectsAreFollowedToTheStoredFile()
        {
            var mapper = Mapper();

            Assert.Equal(C, mapper.MapURL(A));
            Assert.Equal("cache/pages/c.dat", mapper.MapURLToFileData(A).Path);
            // From `cache/pages/c.dat`, the file `cache/img/d.dat` is one step up, then into
            // `img`.
            Assert.Equal("../img/d.dat", mapper.MapURLToFile(new Uri("http://h/img/d.png"), "cache/pages/c.dat", '/'));
        }

        [Fact]
        public void AnotherSpecialResponseInTheChainKeepsTheAddress()
        {
            var mapper = Mapper();
            // Replacing the second hop with a not-found response breaks the chain.
            mapper.RequestResponseMap[B] = new SpecialResponse(B, SpecialResponseType.NotFound);

            // With the chain broken, the starting address comes back unchanged and there is no
            // file data.
            Assert.Equal(A, mapper.MapURL(A));
            Assert.Null(mapper.MapURLToFileData(A));
        }

        [Fact]
        public void RelativeLinksResolveAgainstTheBase()
        {
            var mapper = Mapper();

            Assert.Equal("../img/d.dat", mapper.MapURLToFile(C, "cache/pages/c.dat", "../img/d.png", '/'));
            // `/other.html` has no stored file, so the absolute address comes back.
            Assert.Equal("http://h/other.html", mapper.MapURLToFile(C, "cache/pages/c.dat", "/other.html", '/'));
            Assert.Equal("x{y}.html", mapper.MapURLToFile(C, "cache/pages/c.dat", "x{y}.html", '/'));
            // A whitespace-only link maps to an empty string.
            Assert.Equal("", mapper.MapURLToFile(C, "cache/pages/c.dat", "  ", '/'));
            Assert.Equal("not a url", mapper.MapURLToFile("not a url", "cache/pages/c.dat", '/'));
        }

        [Fact]
        public void RequestUrlsCompareWithoutTheirFragment()
        {
            var comparer = UriComponentComparer.HttpRequestUrl;

            // The fragment is ignored, but the query and the path's case both count.
            Assert.True(comparer.Equals(new Uri("http://h/a?x=1#top"), new Uri("http://h/a?x=1")));
            Assert.False(comparer.Equals(new Uri("http://h/a?x=1"), new Uri("http://h/a?x=2")));
            Assert.False(comparer.Equals(new Uri("http://h/A"), new Uri("http://h/a")));
            // Two nulls are not equal.
            Assert.False(comparer.Equals(null, null));
            // Hash codes also ignore the fragment, which keeps them consistent with `Equals`.
            Assert.Equal(comparer.GetHashCode(new Uri("http://h/a#top")), comparer.GetHashCode(new Uri("http://h/a")));
        }
    }
}
