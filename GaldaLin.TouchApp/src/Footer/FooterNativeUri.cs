/*
 * Builds and parses links of the form native:action/data?key=value. Parse strips the scheme, then
 * splits off the action, the data and, for the camera action only, a query string, and returns
 * them as a FooterNativeUri. ToString writes these parts back in the same layout, and
 * ParseQueryValues turns a key=value list into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GaldaLin.TouchApp.Footer
{
    public class FooterNativeUri
    {
        public const string SCHEME_WITH_DELIM = "native:";
        public string Action { get; set; }
        public string Data { get; set; }
        public IDictionary<string, string> QueryValues
        {
            // The dictionary is created on first read, so callers can add pairs at once; ToString
            // checks the field, so a never-read collection adds no '?'.
            get { return _queryValues ?? (_queryValues = new Dictionary<string, string>()); }
            set { _queryValues = value; }
        }

        private IDictionary<string, string> _queryValues;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(SCHEME_WITH_DELIM);
            sb.Append(Action).Append('/');
            if (!String.IsNullOrWhiteSpace(Data))
            {
                sb.Append(Uri.EscapeUriString(Data));
            }
            if (_queryValues != null && _queryValues.Count > 0)
            {
                sb.Append('?');
                foreach (var pair in _queryValues)
                {
                    sb.Append(pair.Key)
                        .Append('=')
                        .Append(pair.Value)
                        .Append('&');
                }
                // This drops the trailing '&' left by the loop; for example, {email:a, subject:b}
                // with no data gives native:camera/?email=a&subject=b.
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }

        public static bool IsNativeUri(string uri)
        {
            if (String.IsNullOrWhiteSpace(uri))
            {
                return false;
            }
            // The prefix check ignores case, so NATIVE:share also counts.
            return uri.StartsWith(SCHEME_WITH_DELIM, StringComparison.OrdinalIgnoreCase);
        }

        public static FooterNativeUri Parse(string url)
        {
            if (!IsNativeUri(url))
            {
                throw new ArgumentOutOfRangeException("url", url, "Url is not a 'native' uri");
            }
            string action = url.Substring(SCHEME_WITH_DELIM.Length);
            string data = null;
            if (action.Contains("/"))
            {
                string[] splits = action.Split(new char[] {'/'}, 2);
                action = splits[0];
                data = splits[1];
            }
            // If for some reason the action is lower or has upper case
            action = action.ToLowerInvariant();
            IDictionary<string, string> query = null;
            // Only the camera action has its query split off; for other actions any '?' stays
            // inside Data.
            if (action == FooterCommands.ACTION_CAMERA)
            {
                if (data != null && data.Contains("?"))
                {
                    string[] splits = data.Split(new char[] { '?' }, 2);
                    data = splits[0];
                    query = ParseQueryValues(splits[1]);
                }
            }
            // Blank data becomes null; otherwise escapes are decoded, so hello%20world becomes
            // hello world.
            if (String.IsNullOrWhiteSpace(data))
            {
                data = null;
            }
            else
            {
                data = Uri.UnescapeDataString(data);
            }
            return new FooterNativeUri()
            {
                Action = action,
                Data = data,
                QueryValues = query
            };
        }

        /// <summary>
        /// The query may come with or without a leading '?'; blank input returns null.
        /// </summary>
        public static IDictionary<string, string> ParseQueryValues(string query)
        {
            if (String.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }
            string[] args = query.Split('&');
            if (args.Length == 0)
            {
                return null;
            }
            IDictionary<string, string> result = new Dictionary<string, string>(args.Length);
            foreach (string s in args)
            {
                // A part without '=' is stored as a key with a null value. A part with '=' is
                // split at the first '=' only, so the value may itself contain '=', and only the
                // value is unescaped.
                if (!s.Contains("="))
                {
                    // Add throws on a repeated key, so input such as a&a or a=1&a=2 raises an
                    // ArgumentException.
                    result.Add(s, null);
                    continue;
                }
                string[] keyValue = s.Split(new char[] {'='}, 2);
                result.Add(keyValue[0], Uri.UnescapeDataString(keyValue[1]));
            }
            return result;
        }
    }
}
