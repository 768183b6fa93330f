/*
 * Tests FooterNativeUri, the native: links that a footer page uses to ask for app actions: parsing
 * into an action and percent-decoded data, writing back, query handling for the camera action
 * alone, and the rejection of bad input.
 */
using System;
using GaldaLin.TouchApp.Footer;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class FooterNativeUriTests
    {
        [Fact]
        public void FooterLinksAreParsedAndWritten()
        {
            // The data after the slash is percent-decoded.
            var browse = FooterNativeUri.Parse("native:browse/http%3A%2F%2Fh%2Fa%20b");

            Assert.Equal(FooterCommands.ACTION_BROWSE, browse.Action);
            Assert.Equal("http://h/a b", browse.Data);

            var sms = new FooterNativeUri { Action = FooterCommands.ACTION_SMS, Data = "hello world" };
            // ToString encodes the space as %20, and parsing that result gives back the original
            // data.
            Assert.Equal("native:sms/hello%20world", sms.ToString());
            Assert.Equal("hello world", FooterNativeUri.Parse(sms.ToString()).Data);
        }

        [Fact]
        public void OnlyTheCameraKeepsAQuery()
        {
            var camera = FooterNativeUri.Parse("native:CAMERA/photo?email=a%40b.c&subject=Hi&flag");
            var share = FooterNativeUri.Parse("native:share/text?x=1");
            var bare = FooterNativeUri.Parse("native:pushlog");

            // The action is lowercased, and only for the camera is the query split off into
            // decoded QueryValues; a key without '=' maps to null.
            Assert.Equal("camera", camera.Action);
            Assert.Equal("photo", camera.Data);
            Assert.Equal("a@b.c", camera.QueryValues[FooterCommands.CAMERA_EMAIL]);
            Assert.Equal("Hi", camera.QueryValues[FooterCommands.CAMERA_SUBJECT]);
            Assert.Null(camera.QueryValues["flag"]);
            // Other actions keep the query as part of their data.
            Assert.Equal("text?x=1", share.Data);
            Assert.Empty(share.QueryValues);
            Assert.Equal(FooterCommands.ACTION_PUSHLOG, bare.Action);
            // A link with no slash carries no data.
            Assert.Null(bare.Data);
        }

        [Fact]
        public void BadInputIsRejected()
        {
            // Anything outside the native scheme is rejected with ArgumentOutOfRangeException, and
            // a repeated query key raises ArgumentException.
            Assert.Throws<ArgumentOutOfRangeException>(() => FooterNativeUri.Parse("http://h/native:browse"));
            Assert.False(FooterNativeUri.IsNativeUri(" "));
            Assert.Null(FooterNativeUri.ParseQueryValues(" "));
            Assert.Throws<ArgumentException>(() => FooterNativeUri.ParseQueryValues("a=1&a=2"));
        }
    }
}
