/*
 * Classifies HTTP content-type strings as HTML, CSS or JavaScript, and picks a file extension for
 * a content type. Every check first cuts the string at its first ';' with TrimCharEncoding, then
 * compares the remaining media type by prefix or by exact match, with case counting in both.
 * ContentTypeFileExtension handles text/html itself and otherwise looks the type up in a table
 * built once by the static constructor. Null or whitespace input gives false, or the caller's
 * input or extension back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// Helpers for working with MIME content types.
    /// </summary>
    public static class MIMEUtils
    {
        public static bool isHTMLContentType(string contentType)
        {
            if (String.IsNullOrWhiteSpace(contentType))
            {
                return false;
            }
            // A prefix test is enough here because the parameters are already cut off. For
            // example, "text/html; charset=utf-8" becomes "text/html" and matches.
            var type = TrimCharEncoding(contentType);
            return (type.StartsWith("text/html") || type.StartsWith("application/xhtml+xml"));
        }

        public static bool isCSSContentType(string contentType)
        {
            if (String.IsNullOrWhiteSpace(contentType))
            {
                return false;
            }
            var type = TrimCharEncoding(contentType);
            return type.StartsWith("text/css");
        }

        public static bool isJSContentType(string contentType)
        {
            if (String.IsNullOrWhiteSpace(contentType))
            {
                return false;
            }
            var type = TrimCharEncoding(contentType);
            return (type.StartsWith("application/javascript") || 
                    type.StartsWith("text/javascript") ||
                    type.StartsWith("application/x-javascript") ||
                    type.StartsWith("application/ecmascript"));
        }

        public static string TrimCharEncoding(string contentType)
        {

            string charEncode;
            // The charset comes back through the out argument and is ignored here.
            return TrimCharEncoding(contentType, out charEncode);
        }

        public static string TrimCharEncoding(string contentType, out string charEncode)
        {
            charEncode = null;
            if (String.IsNullOrWhiteSpace(contentType))
            {
                // Null, empty or whitespace input comes back unchanged, so callers can receive
                // null.
                return contentType;
            }
            // Only leading whitespace is removed. Any whitespace before the ';' stays in the
            // returned type.
            var type = contentType.TrimStart();
            if (type.Contains(";"))
            {
                // Example: " text/html; charset=UTF-8" gives charEncode " charset=UTF-8", which is
                // then cut to "UTF-8". If there is no "charset=", charEncode keeps all the text
                // after the first ';'.
                charEncode = type.Substring(type.IndexOf(';') + 1);
                if (charEncode.Contains("charset="))
                {
                    charEncode = charEncode.Substring(charEncode.IndexOf("charset=") + "charset=".Length);
                }
                type = type.Substring(0, type.IndexOf(';'));
            }
            return type;
        }

        /// <summary>
        /// Try to determine a reasonable "file extension" from the Mime
        /// type of content. If an existing extension is already known
        /// we want to keep it (so that for instance if we have a .xhtml content can
        /// type we don't ignore this for the "standard" text/html content type 
        /// for the .html extension).
        /// </summary>
        /// <param name="contentType">Content type.</param>
        /// <param name="curExtension">Known file extension, if any.</param>
        public static string ContentTypeFileExtension(string contentType, string curExtension = null)
        {
            // Callers get back their own extension, or an empty string, whenever no mapping
            // applies.
            string result = String.Empty;
            if (curExtension != null)
            {
                result = curExtension;
            }

            if (String.IsNullOrWhiteSpace(contentType))
            {
                return result;
            }

            var type = TrimCharEncoding(contentType);

            // text/html is handled before the table lookup so that a known ".htm" extension is
            // kept. Any other extension is replaced by ".html".
            if (type == "text/html")
            {
                if (curExtension != null && curExtension == ".htm")
                {
                    return curExtension;
                }
                return ".html";
            }

            // The lookup needs an exact, case-sensitive key. "application/javascript" has no
            // entry, so it falls back to result.
            if (MIME_TO_FILE_EXT.ContainsKey(type))
            {
                return MIME_TO_FILE_EXT[type];
            }

            return result;
        }

        private static readonly ReadOnlyDictionary<string, string> MIME_TO_FILE_EXT;
        /// <summary>
        /// Runs once, before the class is first used. Add throws on a duplicate key, so each media
        /// type may appear only once. The read-only wrapper keeps callers from changing the table.
        /// </summary>
        static MIMEUtils()
        {
            var MimeToExt = new Dictionary<string, string>();
            MimeToExt.Add("text/css", ".css");
            MimeToExt.Add("text/html", ".html");
            MimeToExt.Add("text/javascript", ".js");
            MimeToExt.Add("text/xml", ".xml");
            MimeToExt.Add("application/x-javascript", ".js");
            MimeToExt.Add("application/ecmascript", ".js");
            MimeToExt.Add("image/gif", ".gif");
            MimeToExt.Add("image/jpeg", ".jpg");
            MimeToExt.Add("image/pjpeg", ".jpg");
            MimeToExt.Add("image/png", ".png");
            MimeToExt.Add("image/svg+xml", ".svg");
            MimeToExt.Add("image/tiff", ".tiff");
            MimeToExt.Add("application/json", ".json");
            MimeToExt.Add("application/xhtml+xml", ".xhtml");
            MimeToExt.Add("application/xml", ".xml");
            MIME_TO_FILE_EXT = new ReadOnlyDictionary<string, string>(MimeToExt);
        }
    }
}
