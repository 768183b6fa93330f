using System;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// Descriptor for a "special" (e.g. redirect) response that
    /// may need to be accounted for in locally cached content.
    /// </summary>
    public class SpecialResponse
    {
        /// <summary>
        /// The originally requested URI.
        /// </summary>
        /// <value>The requested URI.</value>
        public Uri RequestedUri { get; protected set; }
        /// <summary>
        /// The type of "special" response awaiting handling.
        /// </summary>
        /// <value>The type.</value>
        public SpecialResponseType Type { get; protected set; }
        /// <summary>
        /// The URI where the response points to.  In some cases
        /// the server might still respond with content, for instance
        /// on <see cref="SpecialResponseType.Redirect"/> responses.
        /// </summary>
        /// <value>The new URI.</value>
        public Uri NewUri { get; protected set; }

        /// <summary>
        /// newUri may be null. The redirect factory is the only one here that requires it.
        /// </summary>
        public SpecialResponse(Uri reqUri, SpecialResponseType type, Uri newUri)
        {
            if (reqUri == null)
                throw new ArgumentNullException("reqUri");
            // A relative requested URI is rejected, matching the absolute-URI rule in FileData.
            if (reqUri.IsAbsoluteUri == false)
                throw new ArgumentOutOfRangeException("reqUri", "reqUri must be an absolute Uri");

            RequestedUri = reqUri;
            Type = type;
            NewUri = newUri;
        }

        public SpecialResponse(Uri reqUri, SpecialResponseType type) : this(reqUri, type, null)
        { }

        public static SpecialResponse RedirectResponse(Uri requested, Uri redirected)
        {
            if (redirected == null)
                throw new ArgumentNullException("redirected");
            return new SpecialResponse(requested, SpecialResponseType.Redirect, redirected);
        }
    }
}
