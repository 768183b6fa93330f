using System;
using System.Net;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// Revalidates one stored file with the validators of its cache info; the answer is stored as a
    /// <see cref="CacheRequest"/> stores it (a 304 keeps the copy, a 200 replaces it).
    /// </summary>
    public class CacheUpdateRequest : CacheRequest
    {
        readonly IFileData _fileData;

        public CacheUpdateRequest(IFileData fileData)
            : base(fileData.ResponseUri)
        {
            _fileData = fileData;
        }

        protected override HttpWebRequest MakeRequest()
        {
            var req = base.MakeRequest();
            var reval = _fileData.CacheInfo.MakeRevalidationHeaders();
            if (reval != null)
            {
                string value;
                if (reval.TryGetValue("If-None-Match", out value))
                {
                    req.Headers["If-None-Match"] = value;
                }
                if (reval.TryGetValue("If-Modified-Since", out value))
                {
                    req.IfModifiedSince = DateTimeOffset.Parse(value).UtcDateTime;
                }
            }
            return req;
        }
    }
}
