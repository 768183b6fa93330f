/*
 * Tests the XML cache index AssetsFile: a full round trip of its start page, stored responses and
 * redirects, the rejection of entries that lack required parts, and tolerance of a damaged
 * creation date. Entries are built in memory, written to a MemoryStream and read back through
 * FromStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using GaldaLin.TouchApp;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class AssetsFileTests
    {
        [Fact]
        public void CacheIndexSurvivesWriteAndRead()
        {
            var retrieved = new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.Zero);
            var page = new Uri("http://h/apps/42/index.html");
            var assets = new AssetsFile { StartUri = page, StartPath = "h/new/a.dat" };
            // The last argument sets AlwaysUpdate, which is checked after the round trip.
            assets.ResponseFileMap[page] = new FileData("h/new/a.dat", page,
                new Dictionary<string, string> { { "Content-Type", "text/html" }, { "ETag", "\"v1\"" } }, retrieved, true);
            var root = new Uri("http://h/apps/42/");
            // Stores a redirect from the folder url to the page in the request map, apart from the
            // stored files.
            assets.RequestResponseMap[root] = SpecialResponse.RedirectResponse(root, page);

            var stream = new MemoryStream();
            assets.WriteToStream(stream);
            stream.Position = 0;
            var back = AssetsFile.FromStream(stream);

            Assert.Equal(page, back.StartUri);
            Assert.Equal("h/new/a.dat", back.StartPath);
            var file = back.ResponseFileMap[page];
            // Equal values with the same hash code show that the FileData read back compares by
            // value with the one written.
            Assert.Equal(assets.ResponseFileMap[page], file);
            Assert.Equal(assets.ResponseFileMap[page].GetHashCode(), file.GetHashCode());
            Assert.Equal("h/new/a.dat", file.Path);
            Assert.Equal(retrieved, file.DateRetrieved);
            Assert.True(file.AlwaysUpdate);
            Assert.Equal("text/html", file.ContentType);
            // The header written as ETag is found under etag after reading, so header lookup
            // ignores case.
            Assert.Equal("\"v1\"", file.Headers["etag"]);
            var redirect = back.RequestResponseMap[root];
            Assert.Equal(SpecialResponseType.Redirect, redirect.Type);
            Assert.Equal(page, redirect.NewUri);
        }

        /// <summary>
        /// Each entry lacks one required part: the for or type of a special response, a known type,
        /// the path, uri or dateRetrieved of a file entry, or a header's value.
        /// </summary>
        [Theory]
        [InlineData("<specialResponse type=\"Redirect\" />")]
        [InlineData("<specialResponse for=\"http://h/a\" />")]
        [InlineData("<specialResponse for=\"http://h/a\" type=\"NoSuchType\" />")]
        [InlineData("<fileData uri=\"http://h/a\"><dateRetrieved>2026-12-01T10:00:00Z</dateRetrieved></fileData>")]
        [InlineData("<fileData path=\"a.dat\"><dateRetrieved>2026-12-01T10:00:00Z</dateRetrieved></fileData>")]
        [InlineData("<fileData path=\"a.dat\" uri=\"http://h/a\"><header name=\"ETag\" value=\"x\" /></fileData>")]
        [InlineData("<fileData path=\"a.dat\" uri=\"http://h/a\"><header name=\"ETag\" /><dateRetrieved>2026-12-01T10:00:00Z</dateRetrieved></fileData>")]
        public void MissingRequiredPartsRaiseXmlErrors(string entry)
        {
            // The wrapper carries a valid dateCreated, so the only fault lies in the entry under
            // test.
            var xml = "<?xml version=\"1.0\"?><assets><dateCreated>2026-12-01T10:00:00Z</dateCreated>" + entry + "</assets>";

            Assert.Throws<XmlException>(() => AssetsFile.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
        }

        [Fact]
        public void ADamagedCreationDateIsPassedOver()
        {
            var xml = "<assets><dateCreated>not a date</dateCreated><fileData path=\"a.dat\" uri=\"http://h/a\"><dateRetrieved>2026-12-01T10:00:00Z</dateRetrieved></fileData></assets>";

            var back = AssetsFile.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            // The unreadable date becomes DateTimeOffset.MinValue, and the file entry is still
            // read.
            Assert.Equal(DateTimeOffset.MinValue, back.CreateDate);
            Assert.Single(back.ResponseFileMap);
        }
    }
}
