/*
 * Turns a resource URI into a relative local file path. The URI's path segments become folders,
 * the query string is folded into the last segment's file name, and a name that is too long is
 * replaced with a GUID. Because the Obsolete attribute is set to error, any code that uses this
 * type fails to compile.
 */
using System;
using System.IO;
using System.Linq;

namespace GaldaLin.TouchApp
{
	/// <summary>
	/// This class is deprecated; it builds a local file path from a resource url
	/// </summary>
    [Obsolete("Cached file names are no longer based on the original url", true)]                                   
    public class FileUrlUtil
    {
        public const string DEFAULT_DIR_FILENAME = "index1.html";


        public int MaxFileName = 32;

        public FileUrlUtil()
        {
        }

        public string GetLocalFilePath(Uri uri, string contentType = null)
        {
            var fileParts = uri.GetComponents(UriComponents.Path, UriFormat.SafeUnescaped).Split('/').ToList<string>();
            // Split always yields at least one part, so only the trailing-empty case can fire
            // here: a path ending in '/', or the site root, gets index1.html as its file name.
            if(fileParts.Count == 0 || fileParts.Last() == "")
                fileParts.Add(DEFAULT_DIR_FILENAME);
                
            var fileName = fileParts.Last();
            string fileExt = null;
            if (fileName.Contains(".")) 
            {
                var iPos = fileName.LastIndexOf('.');
                fileExt = fileName.Substring(iPos);
                fileName = fileName.Substring(0, iPos);
            }

            fileName += MangledQueryString(uri);
            fileExt = MIMEUtils.ContentTypeFileExtension(contentType, fileExt);

            fileParts.RemoveAt(fileParts.Count - 1);
            fileParts.Add(AdjustLongFileName(fileName, fileExt).Replace('%', '-'));

            return Path.Combine(fileParts.ToArray());
        }

        public string MangledQueryString(Uri uri)
        {
            if (uri == null || string.IsNullOrWhiteSpace(uri.Query))
            {
                return string.Empty;
            }

			return uri.Query.Replace("?", "-").Replace("&", "-").Replace("=", "-").Replace("://", "-");
        }

        public string AdjustLongFileName(string fName, string extension)
        {
            if (fName == null || extension == null) {
                return null;
            }

            var retVal = fName + extension;
            if(MaxFileName == 0)
                return retVal;

            if (retVal.Length <= MaxFileName) {
                return retVal;              
            } else {
                // Zero turns off the limit. A longer name is replaced by a new GUID plus the
                // extension, so the result differs on every call and can still exceed MaxFileName.
                return Guid.NewGuid().ToString() + extension;          
            }
        }
    }
}
