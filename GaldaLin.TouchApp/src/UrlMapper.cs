/*
 * Resolves absolute URLs against two maps. RequestResponseMap holds special responses such as
 * redirects, and ResponseFileMap ties a URL to locally stored file data. MapURL gets the final key
 * either by following redirect chains or by reverse-looking-up a stored file path. The
 * MapURLToFile overloads then turn that key into a path relative to a given file, and return the
 * URL text instead when no file is mapped. The string-taking MapURLToFile overloads parse or
 * resolve their input first and return input they cannot parse unchanged; the maps are only read
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GaldaLin.TouchApp.PathExtensions;

namespace GaldaLin.TouchApp
{
    public class UrlMapper : IRequestResponseFileMapping
    {

        // This string shouldn't be url encoded, excluded '<', '>', '"', '#', '{', '}', '|', '\', '^', '[', ']', and '`'
        public static readonly Regex UNSAFE_URL_CHARS = new Regex("[<>\"#{}|\\\\^\\[\\]`]");

		/// <summary>
		/// A dictionary of response to full resource uri
		/// </summary>
		public virtual IDictionary<Uri, SpecialResponse> RequestResponseMap { get; protected set; }

		public virtual IDictionary<Uri, IFileData> ResponseFileMap { get; protected set; }


		/// <summary>
		/// Initializes a new instance of the <see cref="GaldaLin.TouchApp.UrlMapper"/> class, 
		/// with an initial RequestResponseMap and ResponseFileMap
		/// </summary>
		/// <param name="reqResponseMap">Request response map.</param>
		/// <param name="respFileMap">Resp file map.</param>
		public UrlMapper(IDictionary<Uri, SpecialResponse> reqResponseMap, IDictionary<Uri, IFileData> respFileMap)
        {
            if (reqResponseMap == null)
            {
                throw new ArgumentNullException("reqResponseMap");
            }

            if (respFileMap == null)
            {
                throw new ArgumentNullException("respFileMap");
            }

            // The dictionaries are kept by reference, not copied, so entries the caller adds later
            // are visible to every lookup.
            RequestResponseMap = reqResponseMap;
            ResponseFileMap = respFileMap;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="GaldaLin.TouchApp.UrlMapper"/> class  with 
		/// empty request and file response maps
		/// </summary>
		public UrlMapper() : this(
            new Dictionary<Uri, SpecialResponse>(UriComponentComparer.HttpRequestUrl), // Replicates behavior of Uri in .Net's HttpWebRequest class
            new Dictionary<Uri, IFileData>(UriComponentComparer.HttpRequestUrl))
        {
        }


        /// <summary>
        /// Both mappers end up reading the same dictionary instances.
        /// </summary>
        public UrlMapper(IRequestResponseFileMapping mapping) : this(mapping.RequestResponseMap, mapping.ResponseFileMap)
        {
        }


        public virtual bool ContainsUrl(Uri url)
        {
            if (url == null)
			{
				throw new ArgumentNullException ("url");
			}

		
            if (!url.IsAbsoluteUri)
            {
                throw new ArgumentOutOfRangeException("url", url, "Url must be an absolute uri");
            }

			// The map properties are virtual and can be overridden, so each one is checked for
			// null before use; a URL found in either map counts as known.
			if (ResponseFileMap != null && ResponseFileMap.ContainsKey (url))
				return true;
            
            if(RequestResponseMap != null && RequestResponseMap.ContainsKey(url))
                return true;

            return false;
        }

        public virtual Uri MapURL(Uri baseUri)
        {
			if (baseUri == null)
			{
				throw new ArgumentNullException ("baseUri");
			}


			if (!baseUri.IsAbsoluteUri)
			{
				throw new ArgumentOutOfRangeException ("baseUri", baseUri, "Uri must be absolute: ");
			}


            Uri retVal = baseUri;

            SpecialResponse sr = null;
            // Redirects are followed until the current URL has no entry. With a→b and b→c as
            // redirects and c unmapped, the result is c. Any other special response type in the
            // chain returns the original baseUri instead.
            if (RequestResponseMap.ContainsKey(retVal))
            {
                sr = RequestResponseMap[retVal];
                while (sr != null)
                {
                    // Clearing sr first ends the loop once a redirect target is not itself in the
                    // map.
                    sr = null;
                    if (RequestResponseMap.ContainsKey(retVal))
                    {
                        sr = RequestResponseMap[retVal];
                        SpecialResponseType specialType = sr.Type;
                        switch (specialType)
                        {
                            case SpecialResponseType.Redirect:
                                retVal = sr.NewUri;
                                break;
                            default:
                                return baseUri;
                        }
                    }
                }
            }
            else // Find simple response file match
            {
                // With no special response, this searches for a file entry whose stored path
                // equals this URL, compared case-insensitively, and returns that entry's key. With
                // no match, the input URL is returned as is.
                foreach (var kv in ResponseFileMap)
                {
                    if (kv.Value.Path.ToLower() == retVal.AbsoluteUri.ToLower())
                    {
                        retVal = kv.Key;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps the URL extending the base url by the relative url 
        /// </summary>
        /// <returns>The [UURL].</returns>
        /// <param name="baseUri">Base URI.</param>
        /// <param name="relUrl">Relative URL.</param>
        public virtual Uri MapURL(Uri baseUri, Uri relUrl)
        {
            if (relUrl == null)
            {
                return MapURL(baseUri);
            }

            if (baseUri == null)
			{
				throw new ArgumentNullException ("baseUri");
			}


			if (!baseUri.IsAbsoluteUri)
			{
				throw new ArgumentOutOfRangeException ("baseUri", baseUri, "Uri must be absolute: ");
			}



            return MapURL(new Uri(baseUri, relUrl));
        }

        /// <summary>
        /// Maps the URL extending the base url by the relative url 
        /// </summary>
        /// <returns>The [UURL].</returns>
        /// <param name="baseUri">Base URI.</param>
        /// <param name="relUrl">Relative URL.</param>
        public virtual Uri MapURL(Uri baseUri, string relUrl)
        {
            if (relUrl == null)
            {
                return MapURL(baseUri);
            }

            // The string is parsed as relative only, so an absolute URL string makes the Uri
            // constructor throw UriFormatException.
            return MapURL(baseUri, new Uri(relUrl, UriKind.Relative));
        }


		public virtual string MapURLToFile(Uri baseUri, string baseFile, char? PathSeparator = null)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

	
            if (!baseUri.IsAbsoluteUri)
            {
                throw new ArgumentOutOfRangeException("baseUri", baseUri, "Uri must be absolute: ");
            }

			if (baseFile == null) 
			{
				throw new ArgumentNullException ("baseFile");
			}

            // Redirects and reverse file lookups are resolved before the file map is consulted.
            Uri mappedUrl = MapURL(baseUri);
            if (mappedUrl == null)
            {
                return baseUri.AbsoluteUri;
            }

            // An unmapped URL is returned as its full absolute text rather than as a file path.
            if (!ResponseFileMap.ContainsKey(mappedUrl))
            {
                return mappedUrl.AbsoluteUri;
            }

            var mappedFileData = ResponseFileMap[mappedUrl];

			string fileRelUrl;
			// When a separator is supplied, both the relative path and its escaping use it;
			// otherwise the extension methods' default is used.
			if (PathSeparator != null)
				fileRelUrl = baseFile.RelativeFilePathTo (mappedFileData.Path, PathSeparator.Value);
			else
				fileRelUrl = baseFile.RelativeFilePathTo(mappedFileData.Path);

			// UrlEscapeFilePath is a duplicate of Uri.MakeRelativeUri but lets us do file paths WITHOUT the file URI prefix
			// MakeRelativeUri throws an exception when trying to use file URIs with query strings
			fileRelUrl = PathSeparator != null ? fileRelUrl.UrlEscapeFilePath (PathSeparator.Value) : fileRelUrl.UrlEscapeFilePath ();

			// When the relative path comes out empty but the URL carries a fragment, the fragment
			// alone is returned, including its '#' (e.g. #top), so in-page anchors keep working.
			if (string.IsNullOrEmpty(fileRelUrl) && !string.IsNullOrEmpty (baseUri.Fragment))
			{
				fileRelUrl = baseUri.Fragment;
			}

            return fileRelUrl;
        }


		public virtual string MapURLToFile(string baseUri, string baseFile, char? PathSeparator = null)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

			if (baseFile == null) 
			{
				throw new ArgumentNullException ("baseFile");
			}

            if (baseUri == string.Empty)
            {
                return baseUri;
            }

            Uri absoluteUri = null;
            try
            {
                // Relative or malformed strings fail to parse here (UriFormatException derives
                // from FormatException) and are returned unchanged.
                absoluteUri = new Uri(baseUri, UriKind.Absolute);
            }
            catch (FormatException)
            {
                return baseUri;
            }

            return MapURLToFile(absoluteUri, baseFile, PathSeparator);
        }


		public virtual string MapURLToFile(Uri baseUri, string baseFile, string url, char? PathSeparator = null)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

			if (!baseUri.IsAbsoluteUri) 
			{
				throw new ArgumentOutOfRangeException ("baseUri", baseUri, "Uri must be absolute: ");
			}

			if (baseFile == null) 
			{
				throw new ArgumentNullException ("baseFile");
			}

			if (url == null) 
			{
				throw new ArgumentNullException ("url");
			}


            if (string.IsNullOrWhiteSpace(url))
            {
                return "";
            }

            string urlPath = url;
            // Only the part before the first '#' is scanned for unsafe characters. The full url,
            // fragment included, is what gets resolved, so MapURLToFile can fall back on the
            // fragment.
            if (url.Contains("#"))
            {
                // Only worry about front path
                urlPath = urlPath.Substring(0, urlPath.IndexOf('#'));
            }

            // Check for problem chars
            if (UNSAFE_URL_CHARS.IsMatch(urlPath))
            {
                // A link with any UNSAFE_URL_CHARS character in its path is returned untouched
                // instead of being mapped.
                return url;
            }
              

            Uri fileUri = null;
            try
            {
                fileUri = new Uri(baseUri, url);
            }
            catch (FormatException) 
            {
                return url;
            }

           

            return MapURLToFile(fileUri, baseFile, PathSeparator);
        }


		public virtual IFileData MapURLToFileData(Uri url)
		{
            if (url == null)
            {
			    throw new ArgumentNullException ("url");
            }   


            if (!url.IsAbsoluteUri)
            {
			throw new ArgumentOutOfRangeException ("url", url, "Url must be an absolute Uri");
            }

            Uri mappedUrl = MapURL (url);
			// Looks up the URL after redirects and the reverse path lookup; null means no file is
			// stored for it.
			if (ResponseFileMap.ContainsKey (mappedUrl)) 
			{
				return ResponseFileMap [mappedUrl];
			}

			return null;
		}
    }
}
