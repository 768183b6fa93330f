/*
 * Checks how request addresses and content types become local file names, how MIME helpers read
 * content types, and how file paths are made relative and escaped as URLs. The address tests reach
 * the file-name helper through reflection and `dynamic`, so each call there is bound at run time
 * and its result is cast back to `string`.
 */
using System;
using System.IO;
using GaldaLin.TouchApp;
using GaldaLin.TouchApp.PathExtensions;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class LocalFileTests
    {
        // FileUrlUtil is obsolete as an error, so it can only be reached at run time.
        static dynamic FileUrlUtil() => Activator.CreateInstance(typeof(AppInfo).Assembly.GetType("GaldaLin.TouchApp.FileUrlUtil"));

        [Fact]
        public void AddressesBecomeLocalFileNames()
        {
            var util = FileUrlUtil();

            // An address ending in a slash maps to `index1.html` inside that directory.
            Assert.Equal(Path.Combine("dir", "index1.html"), (string)util.GetLocalFilePath(new Uri("http://h/dir/"), "text/html"));
            // The query `x=1` is folded into the name as `-x-1`, the charset parameter is ignored,
            // and `.php` gives way to `.html` for an HTML type.
            Assert.Equal(Path.Combine("a", "page-x-1.html"), (string)util.GetLocalFilePath(new Uri("http://h/a/page.php?x=1"), "text/html; charset=utf-8"));
            // The path has no extension, so the content type supplies `.png`.
            Assert.Equal(Path.Combine("img", "logo.png"), (string)util.GetLocalFilePath(new Uri("http://h/img/logo"), "image/png"));
            string longName = util.GetLocalFilePath(new Uri("http://h/" + new string('n', 40) + ".css"), "text/css");
            // A 40-character name is cut so the whole result is 40 characters: 36, plus the four
            // of `.css`.
            Assert.Equal(36 + ".css".Length, longName.Length);
        }

        [Fact]
        public void ContentTypesGiveExtensions()
        {
            // The charset parameter is split off into the out value, leaving the bare type.
            Assert.Equal("text/html", MIMEUtils.TrimCharEncoding("text/html; charset=utf-8", out var encoding));
            Assert.Equal("utf-8", encoding);
            // An extension that already fits the type (`.htm`) is kept; one that doesn't (`.php`,
            // `.dat`) is replaced; an unknown type keeps the given extension.
            Assert.Equal(".htm", MIMEUtils.ContentTypeFileExtension("text/html", ".htm"));
            Assert.Equal(".html", MIMEUtils.ContentTypeFileExtension("text/html", ".php"));
            Assert.Equal(".png", MIMEUtils.ContentTypeFileExtension("image/png", ".dat"));
            Assert.Equal(".bin", MIMEUtils.ContentTypeFileExtension("application/unknown", ".bin"));
            Assert.True(MIMEUtils.isHTMLContentType("application/xhtml+xml"));
            // The HTML check is case-sensitive, so `Text/HTML` is not recognized.
            Assert.False(MIMEUtils.isHTMLContentType("Text/HTML"));
            // A trailing `;charset=` parameter does not stop the JavaScript type from being
            // recognized.
            Assert.True(MIMEUtils.isJSContentType("application/x-javascript;charset=utf-8"));
            Assert.True(MIMEUtils.isCSSContentType("text/css"));
        }

        [Fact]
        public void RelativePathsAndEscaping()
        {
            // The path is taken from the source file's directory: from `a/b` one step up reaches
            // `a`, then down to `d/e.txt`.
            Assert.Equal("../d/e.txt", "a/b/c.txt".RelativeFilePathTo("a/d/e.txt", '/'));
            // A path to the same file is empty.
            Assert.Equal("", "a/b/c.txt".RelativeFilePathTo("a/b/c.txt", '/'));
            // From `a\b\c` two steps up reach `a`; slashes are swapped only to compare.
            Assert.Equal("../../x/y.txt", @"a\b\c\f.txt".RelativeFilePathTo(@"a\x\y.txt", '\\').Replace('\\', '/'));
            // Backslash separators become `/` and the space is escaped as `%20`.
            Assert.Equal("dir/my%20file.html", @"dir\my file.html".UrlEscapeFilePath('\\'));
            // A whitespace-only path escapes to an empty string.
            Assert.Equal(string.Empty, " ".UrlEscapeFilePath('/'));
            Assert.Equal(Path.DirectorySeparatorChar, PathExtensions.PathExtensions.DefaultPathSeparator);
        }
    }
}
