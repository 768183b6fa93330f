using System;
using System.IO;
using System.Xml.Linq;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// Where this build talks to: the SOAP web service and the push log API. Read from the
    /// buildinfo.xml asset.
    /// </summary>
    internal class BuildInfo
    {
        public string WebServiceAddress { get; private set; }
        public Uri WSURI { get; private set; }

        public static BuildInfo FromStream(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            return new BuildInfo
            {
                WebServiceAddress = (string)root.Element("WebServiceAddress"),
                WSURI = new Uri((string)root.Element("WSURI"), UriKind.Absolute)
            };
        }
    }
}
