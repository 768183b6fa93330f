#pragma warning disable 1591

namespace GaldaLin.TouchApp.Viewer.Android.Webservice {

    /// <summary>
    /// One file of an app: where to download it and where it goes in the cache.
    /// </summary>
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class FileLog {

        public string FileUrl { get; set; }

        public string DestinationUrl { get; set; }
    }

    /// <summary>
    /// The footer of an app's properties.
    /// </summary>
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ApplicationFooterView {
    }

    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum BuildType {

        Normal,

        Demo,

        Preview,
    }
}

#pragma warning restore 1591
