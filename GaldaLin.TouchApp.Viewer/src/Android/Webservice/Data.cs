/*
 * Calls a SOAP 1.1 service synchronously. Each public method passes its method name and
 * alternating parameter names and values to Invoke. Invoke builds the envelope, posts it to Url
 * with the matching SOAPAction header, and deserializes the method's Result element into the
 * requested type. Url starts from the build info's web service address and can be changed before a
 * call. One HttpClient serves every call until Dispose releases it. AppInfoRootExtensions then
 * copies a fetched app info into the portable AppInfo settings.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace GaldaLin.TouchApp.Viewer.Android.Webservice
{
    /// <summary>
    /// SOAP 1.1 client of the GaldaLin web service. Calls block; callers run them off the UI thread.
    /// A nil or missing result is returned as null.
    /// </summary>
    public class Data : IDisposable
    {
        /// <summary>
        /// Namespace of the request elements and of the result element; the SOAPAction value is
        /// this namespace followed by the method name.
        /// </summary>
        const string NS = "http://tempuri.org/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Shared by all calls; a call waiting longer than 60 seconds fails instead of returning.
        /// </summary>
        readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public Data()
        {
            Url = AppCore.BuildInfoData.WebServiceAddress;
        }

        public string Url { get; set; }

        public AppInfoRoot GetAppInfo(string email, string appId)
        {
            return Invoke<AppInfoRoot>("GetAppInfo", "email", email, "appId", appId);
        }

        public AppInfoRoot GetAppInfo2(int memberId, int appId)
        {
            return Invoke<AppInfoRoot>("GetAppInfo2", "memberId", memberId, "appId", appId);
        }

        public ApplicationView InfoObj(string email, string appId)
        {
            return Invoke<ApplicationView>("InfoObj", "email", email, "appId", appId);
        }

        public FileLog[] ResourceList(string email, string appId)
        {
            return Invoke<FileLog[]>("ResourceList", "email", email, "appId", appId);
        }

        /// <summary>
        /// The result element of a call, read with the same serializer shape that writes it.
        /// </summary>
        public static XmlSerializer ResultSerializer(Type type, string method)
        {
            // The root name is the method name plus "Result" in the service namespace, so
            // "GetAppInfo" reads a GetAppInfoResult element.
            return new XmlSerializer(type, new XmlRootAttribute(method + "Result") { Namespace = NS });
        }

        T Invoke<T>(string method, params object[] nameValues) where T : class
        {
            XNamespace ns = NS;
            var call = new XElement(ns + method);
            // nameValues holds pairs: even indexes are element names and odd indexes their values,
            // so callers must pass an even count. For GetAppInfo2 with 5 and 7, this gives
            // memberId 5 and appId 7 as child elements.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                call.Add(new XElement(ns + (string)nameValues[i], nameValues[i + 1]));
            }
            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", call)));

            var request = new HttpRequestMessage(HttpMethod.Post, Url)
            {
                Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml")
            };
            // SOAP 1.1 sends the SOAPAction header value in quotes.
            request.Headers.Add("SOAPAction", "\"" + NS + method + "\"");

            using (var response = _http.Send(request))
            {
                // A non-success status throws here, before any body is parsed.
                response.EnsureSuccessStatusCode();
                var answer = XDocument.Load(response.Content.ReadAsStream());
                // All descendants are searched, so the result element is found wherever the body
                // nests it; only the first match is used.
                var result = answer.Descendants(ns + (method + "Result")).FirstOrDefault();
                // A missing result, or one marked with xsi:nil true, gives null rather than an
                // empty object.
                if (result == null || (bool?)result.Attribute(Xsi + "nil") == true)
                {
                    return null;
                }
                using (var reader = result.CreateReader())
                {
                    return (T)ResultSerializer(typeof(T), method).Deserialize(reader);
                }
            }
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }

    public static class AppInfoRootExtensions
    {
        /// <summary>
        /// The portable settings that the service's app info carries.
        /// </summary>
        public static AppInfo ToPortable(this AppInfoRoot root)
        {
            // Build is matched by member name through its string form, so every service BuildType
            // value needs an AppInfo.BuildType member of the same name, or Enum.Parse throws.
            return new AppInfo
            {
                AppId = root.id,
                AppType = root.appType,
                AppInfoVersion = root.version,
                WebUrl = root.WebUrl,
                Build = (AppInfo.BuildType)Enum.Parse(typeof(AppInfo.BuildType), root.Build.ToString()),
                Orientation = root.Orientation,
                UserAgent = root.UserAgent,
                MobileView = root.MobileView,
                IsActive = root.IsActive,
                CanPreview = root.CanPreview,
                DisabledUri = root.DisabledUri,
                EnableZoom = root.EnableZoom,
                EnableZoomUI = root.EnableZoomUI,
                ExternalLinkOpenType = root.ExternalLinkOpenType,
                MemberEmail = root.MemberEmail,
                SplashImgName = root.SplashImgName,
                GProjectNumber = root.GProjectNumber,
                AzureConnectionString = root.AzureConnectionString,
                FooterBaseUri = root.FooterBaseUri,
                AzureHubPath = root.AzureHubPath,
                MemberId = root.MemberId,
                OtherElements = root.Any,
            };
        }
    }
}
