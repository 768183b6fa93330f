using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

namespace GaldaLin.TouchApp
{
   public class APIPostLog
   {
      public string Status { get; set; }
      public string Message { get; set; }
      public string Payload { get; set; }
   }

   /// <summary>
   /// Basic app information that is common between iOS and Android apps
   /// </summary>
   /// <remarks>AppInfo document can also have extra nodes added as needed. Unknown nodes at the end of the AppInfo element will be
   /// added as XmlNode instances to the OtherElements array.</remarks>
   [XmlRoot("AppInfo"), XmlType("AppInfoRoot")]
   public class AppInfo
   {
      [XmlIgnore]
      public const string DEFAULT_FILE_NAME = "appinfo.xml";
      [XmlIgnore]
      public const string DEFAULT_SPLASH_NAME = "splash.png";
      
      [DefaultValue(GaldaLin.TouchApp.AppType.Online)]
      [XmlAttribute("appType")]
      public virtual int AppType { get; set; }
      
      /// <summary>
      /// Gets or sets the unique integer for this app
      /// </summary>
      /// <value>The unique integer for this app</value>
      /// <remarks>This is the unique IntegerId for this app. The app must be created on GaldaLin server before building is possible. 
      /// The built app will load configuration data from the server using the AppId.</remarks>
      [XmlAttribute("id")]
      public virtual int AppId { get; set; }

      /// <summary>
      /// Gets or sets the schema version of this AppInfo document
      /// </summary>
      /// <value>The schema version of this AppInfo document</value>
      /// <remarks>The version of schema this appinfo document matches. The version is only updated when the actual AppInfo
      /// document schema changes. This means this document is schema version 1 even though the overall TouchApp framework
      /// as changed a number of times since version 1.0.</remarks>
      [XmlAttribute("version"), DefaultValue(1)]
      public virtual int AppInfoVersion { get; set; }

      /// <summary>
      /// Gets or sets the main URL for this app
      /// </summary>
      /// <value>The main URL for this app</value>
      /// <remarks>The AppInfo web URL where the app will first navigate to. On most devices this URL can't exceed 1KB. This may
      /// prevent passing large amounts of data in the query string, particularly on iOS devices.</remarks>
      [XmlElement(DataType = "anyURI")]
      public virtual string WebUrl { get; set; }

      /// <summary>
      /// Gets or sets the build type, either 'Normal' or 'Demo'
      /// </summary>
      /// <value>The app build type</value>
      /// <remarks>If the build type is demo, then many features such as push notifications and the ability to cache the content
      /// in the app are disabled</remarks>
      [XmlElement(IsNullable = false), DefaultValue(AppInfo.BuildType.Normal)]
      public virtual AppInfo.BuildType Build { get; set; }

      /// <summary>
      /// Gets or sets the allowed orientation
      /// </summary>
      /// <value>The allowed orientation 'auto','portrait', or 'landscape'</value>
      /// <remarks>This is one of 'auto', 'portrait', 'landscape'. iOS8 devices behave as if the orientation is always 'auto', which
      /// leads to an 'Upside Down' orientation also being allowed. On iPads, portrait is by default allowed upside down, landscape is
      /// by default allowed with the landscape home button on the left or right</remarks>
      [DefaultValue("auto")]
      [XmlElement(IsNullable = false)]
      public virtual string Orientation { get; set; }

      /// <summary>
      /// Gets or sets the custom user agent
      /// </summary>
      /// <value>The custom user agent suffix</value>
      /// <remarks>TouchApp applications have no custom user-agent by default. Custom user agents can be added to separate app
      /// content from normal browser content.</remarks>
      [XmlElement(IsNullable = false)]
      public virtual string UserAgent { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this <see cref="GaldaLin.TouchApp.AppInfo"/> uses mobile or desktop view.
      /// </summary>
      /// <value><c>true</c> if mobile view; otherwise, <c>false</c>.</value>
      /// <remarks>If <see cref="UserAgent"/> is blank or whitespace, this has no effect, and 'mobile view' is used. Otherwise if this
      /// is set to true, desktop view may be attempted to be performed by using an android tablet user agent.</remarks>
      [DefaultValue(true)]
      public virtual bool MobileView { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this app is active
      /// </summary>
      /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
      /// <remarks>GaldaLin is able to deactivate apps if the subscription fails or is disabled for the app. In addition
      /// 'demo' apps are also deactived, because many features such as push notifications are not enabled in demo mode.</remarks>
      [DefaultValue(true)]
      public virtual bool IsActive { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this instance can be previewed
      /// </summary>
      /// <value><c>true</c> if this instance can be preview; otherwise, <c>false</c>.</value>
      [DefaultValue(true)]
      public virtual bool CanPreview { get; set; }

      /// <summary>
      /// Gets or sets the URI to visit if the app is inactive
      /// </summary>
      /// <value>The url to navigate to if IsActive is false</value>
      [XmlElement(IsNullable = false, DataType = "anyURI")]
      public virtual string DisabledUri { get; set; }

      /// <summary>
      /// Determines whether the user is able to zoom in and out of web content
      /// </summary>
      /// <value><c>true</c> if zoom enabled; otherwise, <c>false</c>.</value>
      [DefaultValue(true)]
      public virtual bool EnableZoom { get; set; }
      
      public virtual bool EnableZoomUI { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether this instance uses the native browser to open external links
      /// </summary>
      /// <value>This feature is no longer used, and setting it to false has no effect</value>
      /// <remarks>There is a setting on an app's content element that allows external links to be opened in a 'sub app', or natively.
      /// As that is the preferred method, this has been deprecated. The new behavior is the default, and cannot be changed. If you
      /// need to open all links natively, you can add add "/ExternalLink" as a supported feature in the app content element.</remarks>
      [Obsolete("ExternalLink 'feature' is no longer used"),DefaultValue(true)]
      public virtual bool ExternalLinkOpenType { get; set; }

      /// <summary>
      /// Gets or sets the email address where GaldaLin server sends push notifications.
      /// </summary>
      /// <value>The email address push notifications or other communication are sent to</value>
      /// <remarks>TouchApp applications may be able to send push notifications via Apple and Google. GaldaLin syncs the devices
      /// with email addresses. This email address is also sent when the app asks for information like favorites (See
      /// <see cref="FavoritesTitle"/></remarks>
      public virtual string MemberEmail { get; set; }

      /// <summary>
      /// Gets or sets the name of the image to display during app loading
      /// </summary>
      /// <value>The name of the image to display as a splash screen</value>
      /// <remarks>If no image is specified, the splash screen is attempted to be loaded from a file 'splash.png' in the current
      /// application bundle folder. If this is not found either there or is blank or a null reference, no splash screen will be
      /// displayed.</remarks>
      [XmlElement(IsNullable = false, DataType = "anyURI")]
      public virtual string SplashImgName { get; set; }

      /// <summary>
      /// Gets or sets the GCM 12 digit project number.
      /// </summary>
      /// <value>The GCM project number</value>
      /// <remarks>Leave blank or empty if this app isn't registered to use GCM. This value should NOT be the API key</remarks>
      [XmlElement(IsNullable = false, DataType = "positiveInteger")]
      public virtual string GProjectNumber { get; set; }

      /// <summary>
      /// Gets or sets the azure connection string.
      /// </summary>
      /// <value>The azure connection string.</value>
      /// <remarks>This is only used on iOS devices, and is used to connect to Azure for push notifications. This will 
      /// likely be replaced by 'AzureHubPath', which is also currently android only.</remarks>
      [XmlElement(IsNullable = false)]
      public virtual string AzureConnectionString { get; set; }

      /// <summary>
      /// Gets or sets the base aboutus URL.
      /// </summary>
      /// <value>The base aboutus URL.</value>
      /// <remarks>If a touchapp url can't be handled by the main app, the footer app is automatically displayed. This URL
      /// will be the base of that url.</remarks>
      [XmlElement(IsNullable = false, DataType = "anyURI")]
      public virtual string FooterBaseUri { get; set; }

      /// <summary>
      /// Gets or sets the azure hub path.
      /// </summary>
      /// <value>The path to the azure hub to sync PushID with.</value>
      /// <remarks>Used instead of the connection string for Android GCM push notifications when using azure</remarks>
      [XmlElement(IsNullable = false)]
      public virtual string AzureHubPath { get; set; }

      /// <summary>
      /// Gets or sets the member identifier.
      /// </summary>
      /// <value>The member identifier.</value>
      /// <remarks>The member id this app is associated with. Does not need to be set.</remarks>
      public virtual int MemberId { get; set; }

      /// <summary>
      /// Gets or sets the GA tracking IDiOS.
      /// </summary>
      /// <value>The GA tracking IDiOS.</value>
      /// <remarks>The Google Analytics identifier to track usage in the iOS version of the app.</remarks>
      [XmlElement(IsNullable = false)]
      public virtual string GATrackingIDiOS {get;set;}

      /// <summary>
      /// Gets or sets a value indicating whether Google Analytics is enabled on iOS
      /// </summary>
      /// <value><c>true</c> if [enable ga tracking iOS]; otherwise, <c>false</c>.</value>
      [DefaultValue(false)]
      public virtual bool EnableGATrackingIDiOS {get;set;}

      /// <summary>
      /// Gets or sets the GA tracking IDAndroid.
      /// </summary>
      /// <value>The GA tracking IDAndroid.</value>
      /// <remarks>The Google Analytics identifier to track usage in the Android version of the app.</remarks>
      [XmlElement(IsNullable = false)]
      public virtual string GATrackingIDAndroid {get;set;}

      /// <summary>
      /// Gets or sets a value indicating whether Google Analytics is enabled on Android
      /// </summary>
      /// <value><c>true</c> if [enable ga tracking android]; otherwise, <c>false</c>.</value>
      [DefaultValue(false)]
      public virtual bool EnableGATrackingIDAndroid {get;set;}

      /// <summary>
      /// Gets or sets a value indicating whether the app should launch the safari app when visiting an external link.</summary>
      /// <value><c>true</c> if [open in safari app]; otherwise, <c>false</c>.</value>
      /// <remarks>This setting is only applicable to iOS apps. If set to true, then any url that is an an external link
      /// (Different host, or a link that TouchApp can't handle such as a MailTo, or a Calendar url, etc) will have those
      /// urls opened in the safari app instead of the in or phone browser I'm a subapp</remarks>
      [DefaultValue(false)]
      public virtual bool OpenInSafariApp {get;set;}

      /// <summary>
      /// Whether or not the native application allow calendar events detected by the webpage
      /// </summary>
      /// <value><c>true</c> if [allow calendar]; otherwise, <c>false</c>.</value>
      /// <remarks>When most sites are viewed over a VPN connection like sslvpn, the calendar button that says add to native
      /// calendar doesn't work. If a site has a strange failure, trying disabling the native event detection may help</remarks>
      [DefaultValue(false)]
      public virtual bool AllowCalendar { get; set; }

      /// <summary>
      /// Uses the left nav on an ios tablet
      /// </summary>
      /// <value><c>true</c> if this instance is left nav; otherwise, <c>false</c>.</value>
      /// <remarks>Whether or not the ios tablet apps use the Left Navigation pane or the classic tilebar. This setting has
      /// no effect on android or ios phone apps. The menu setup icon is shown by default in a floating button, but on the
      /// left nav tablet the tile set must have a tile that has the display type of menu setup, whose url is 
      /// ApplicationOptionsPopup</remarks>
      [DefaultValue(false)]
      public virtual bool IsLeftNav {get;set;}

      /// <summary>
      /// Gets or sets the list of window behavior exceptions
      /// </summary>
      /// <value>The exceptions to the window open behavior</value>
      /// <remarks>Sometimes a webpage wants to use the window.open types of functionality instead of navigate. This is
      /// a multi-element value that contains a list of uris that window.open should try using normal browser window
      /// open behavior. This means mobile safari tries using windows or a new tab instead of a modal window. This only
      /// applies to iOS, android will always try using a new window</remarks>
      [XmlElement(IsNullable = false)]
      public virtual string[] WindowBehaviorExceptions{ get;set;}

      public virtual bool IsIonic { get; set; }

      public virtual string IonicVersionFileUrl { get; set;}

      public virtual bool HasFeedback { get; set;}

      public virtual bool EnableTenantIonic { get; set; }

      public virtual bool ANTracking { get;set;}

      [DefaultValue(false)]
      public virtual bool IsMultiTenant { get; set; }

      [DefaultValue(true)]
      public virtual bool DisplayCustomTenantIcon { get; set; }

      [DefaultValue(true)]
      public virtual bool ShowChooseTenant { get; set; }

      [XmlElement(IsNullable = false)]
      public virtual string MultiTenantTitle { get; set; }

      [XmlElement(IsNullable = false)]
      public virtual String ChooseTenantAlias { get; set;}
      [XmlElement(IsNullable = false)]
      public virtual String MasterAppAlias {get;set;}
      [XmlElement(IsNullable = false)]
      public virtual String TenantHeaderAppAlias { get; set;}
      [XmlElement(IsNullable = false)]
      public virtual String MessagesAlias {get;set;}
      [DefaultValue(true)]
      public virtual Boolean ShowWalkThrough {get;set;}
      [DefaultValue(true)]
      public virtual Boolean ShowTourOnStart { get; set;}
      [XmlElement(IsNullable = false)]
      public virtual String WalkThroughAlias {get;set;}
      [XmlElement(IsNullable = false)]
      public virtual String ShareMessageAlias {get;set;}
      [DefaultValue(false)]
      public virtual Boolean PersistentHeader { get; set;}
      [DefaultValue(true)]
      public virtual Boolean ShowFavorites {get;set;}
      [DefaultValue("Favorites")]
      public virtual string FavoritesTitle {get;set;}
      [DefaultValue("Favorites")]
      public virtual string FavoritesLabel {get;set;}
      [DefaultValue("Notification Categories")]
      public virtual string CategoryPushLabel { get; set; }
      [DefaultValue(false)]
      public virtual bool EnableGCSE {get;set;}
      [DefaultValue("0")]
      public virtual string WebVersion { get; set; }
      public virtual string FooterType { get; set; }
      [DefaultValue("Choose which categories you would like to receive notifications about.")]
      public virtual string PushCategoryInfoLabel { get; set; }
      [DefaultValue("Texting is available only for contacts that contain iPhone or Mobile phone numbers. Any contacts that do not contain a phone number will be non-selectable.")]
      public virtual string ContactPopupText { get; set; }

      [DefaultValue(true)]
      public virtual bool EnableWebKitWebView { get; set; }

      [DefaultValue(true)]
      public virtual bool IsLive {get;set;}

      [DefaultValue(true)]
      public virtual bool EnableRate {get;set;}

      [DefaultValue("")]
      public virtual string AndroidStoreUrl {get;set;}

      [DefaultValue("")]
      public virtual string AppleStoreUrl {get;set;}

      [DefaultValue("")]
      public virtual string SupportEmail {get;set;}
      
      [DefaultValue("")]
      public virtual string PhoneNumber {get;set;}

      [DefaultValue("")]
      public virtual string Name {get;set;}

      /// <summary>
      /// Gets or sets a value indicating whether email address should be sent to a user upon registration.
      /// </summary>
      /// <value><c>true</c> if send register email enabled; otherwise, <c>false</c>.</value>
      [DefaultValue(true)]
      public bool SendRegisterEmail { get;set;}

      /// <summary>
      /// Gets or sets a value indicating whether the cache is enabled on IOS devices.
      /// </summary>
      /// <value><c>true</c> if the cache is enabled on IOS devices; otherwise, <c>false</c>.</value>
      [DefaultValue(true)]
      public bool CacheEnablediOS { get; set;}

      /// <summary>
      /// Gets or sets a value indicating whether the cache is enabled on Android devices.
      /// </summary>
      /// <value><c>true</c> if the cache is enabled on Android devices; otherwise, <c>false</c>.</value>
      [DefaultValue(true)]
      public bool CacheEnabledAndroid { get; set;}

      [XmlElement(IsNullable = false)]
      public string ShareContent { get; set; }

      /// <summary>
      /// Unknown trailing elements are collected here and written back unchanged, so newer settings
      /// survive a load and save by older code.
      /// </summary>
      [XmlAnyElement]
      public object[] OtherElements { get; set; }

      public virtual string AndroidVersion { get; set; }
      public virtual string AppleVersion { get; set; }

      /// <summary>
      /// These constructor values should match each DefaultValue attribute. XmlSerializer leaves
      /// out a member equal to its DefaultValue and does not set it on load, so the constructor
      /// value is what a reader gets for it. Members without DefaultValue, such as
      /// MultiTenantTitle, are always written.
      /// </summary>
      public AppInfo()
      {
         AppInfoVersion = 1;
         AppType = (int) GaldaLin.TouchApp.AppType.Online;
         Orientation = "auto";
         MobileView = true;
         EnableZoom = true;
         IsActive = true;
         CanPreview = true;
         CacheEnablediOS = true;
         CacheEnabledAndroid = true;
         MultiTenantTitle = "Tenant";
         AllowCalendar = false;
         ShowFavorites = true;
         ShareMessageAlias = "Share";
         IsMultiTenant = false;
         ShowChooseTenant = true;
         ShowWalkThrough = true;
         ShowTourOnStart = true;
         EnableGCSE = false;
         EnableWebKitWebView = true;
         HasFeedback = false;
         EnableTenantIonic = true;
         ExternalLinkOpenType = true;
         DisplayCustomTenantIcon = true;
         FavoritesTitle = "Favorites";
         FavoritesLabel = "Favorites";
         CategoryPushLabel = "Notification Categories";
         WebVersion = "0";
         PushCategoryInfoLabel = "Choose which categories you would like to receive notifications about.";
         ContactPopupText = "Texting is available only for contacts that contain iPhone or Mobile phone numbers. Any contacts that do not contain a phone number will be non-selectable.";
         IsLive = true;
         EnableRate = true;
         AndroidStoreUrl = "";
         AppleStoreUrl = "";
         SupportEmail = "";
         PhoneNumber = "";
         Name = "";
         SendRegisterEmail = true;
      }

      /// <summary>
      /// Gets a value indicating whether this instance is landscape allowed, either due to the 'auto' orientation, or if orientation is blank or whitespace
      /// </summary>
      /// <value><c>true</c> if this instance is landscape allowed; otherwise, <c>false</c>.</value>
      [XmlIgnore]
      public virtual bool IsLandscapeAllowed
      {
         get
         {
            // A blank or missing orientation allows both landscape and portrait, the same as
            // "auto".
            if (String.IsNullOrWhiteSpace(this.Orientation))
            {
               return true;
            }
            // The comparison is exact and case-sensitive, so "Landscape" or " auto" allows neither
            // orientation unless it is blank.
            return this.Orientation == "auto" || this.Orientation == "landscape";
         }
      }

      /// <summary>
      /// Gets a value indicating whether portrait is allowed, either duet to the 'auto' orientation, or if orientation is blank or whitespace
      /// </summary>
      /// <value><c>true</c> if this instance is portrait allowed; otherwise, <c>false</c>.</value>
      [XmlIgnore]
      public virtual bool IsPortraitAllowed
      {
         get
         {
            if (String.IsNullOrWhiteSpace(this.Orientation))
            {
               return true;
            }
            // Same exact, case-sensitive match as IsLandscapeAllowed; any value other than the
            // three known strings disables portrait too.
            return this.Orientation == "auto" || this.Orientation == "portrait";
         }
      }

      /// <summary>
      /// Virtual so derived types can serialize as themselves; FromStream&lt;T&gt; and
      /// FromXML&lt;T&gt; build a new T only to obtain its serializer.
      /// </summary>
      public virtual XmlSerializer GetSerializer()
      {
         return new XmlSerializer(typeof(AppInfo));
      }
      
      /// <summary>
      /// Writes the app info to a stream
      /// </summary>
      /// <param name="stream">Stream to write to</param>
      /// <exception cref="ArgumentNullException">thrown if the stream is null</exception>
      /// <remarks>This is strictly the xml document form, the document root tag is the appinfo node</remarks>
      public virtual void WriteToStream(Stream stream)
      {
         if (stream == null) throw new ArgumentNullException("stream");

         GetSerializer().Serialize(stream, this);
      }

      /// <summary>
      /// Writes the AppInfo to an XML stream.
      /// </summary>
      /// <param name="writer">The writer to stream XML data to</param>
      /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null</exception>
      public virtual void WriteToXML(XmlWriter writer)
      {
         if(writer == null) throw new ArgumentNullException("writer");

         GetSerializer().Serialize(writer, this);
      }
      
      /// <summary>
      /// Reads the app info from a stream
      /// </summary>
      /// <param name="stream">Stream.</param>
      /// <exception cref="ArgumentNullException">thrown if the stream is null</exception>
      /// <remarks>This is strictly the xml document form, the document root tag is the appinfo node</remarks>
      public static AppInfo FromStream(Stream stream)
      {
         return FromStream<AppInfo>(stream);
      }

      /// <summary>
      /// Reads an <see cref="AppInfo"/> from an XML stream
      /// </summary>
      /// <param name="reader">XmlReader instance that is reading the appinfo document</param>
      /// <exception cref="ArgumentNullException">thrown if reader is null</exception>
      public static AppInfo FromXML(XmlReader reader)
      {
         return FromXML<AppInfo>(reader);
      }

      public static T FromStream<T>(Stream stream) where T : AppInfo, new ()
      {
         if(stream == null) throw new ArgumentNullException("stream");
         // "as T" returns null instead of throwing when the root deserializes to a type that is
         // not T.
         return new T().GetSerializer().Deserialize(stream) as T; 
      }

      public static T FromXML<T>(XmlReader reader) where T : AppInfo, new ()
      {
         if (reader == null) throw new ArgumentNullException("reader");
         return new T().GetSerializer().Deserialize(reader) as T;
      }

      public override string ToString()
      {
         return String.Format("<{0} id={1} build:{2:G} url={3}>", GetType().Name, AppId, Build, WebUrl);
      }
      [XmlType("BuildType")]
      public enum BuildType
      {
         Normal,
         Demo,
         Preview
      }

   }
   
   public class AppLog
   {
      public int AppId { get; set; }
      public StatusLog Log { get; set; }
   }

   [Obsolete("Footer files are no longer kept in a separate file", true)]
   public class FooterFile
   {
      public const string DEFAULT_FILE_NAME = "footer.xml";
      
      /// <summary>
      /// this is a protected backing field for FileData property used for avoid direct serialization in the XML
      /// </summary>
      [XmlIgnore]
      protected string mFileData;

      [XmlAttribute("lastUpdatedDate", DataType = "dateTime")]
      public virtual DateTime LastUpdatedTime { get; set; }

      [XmlElement("fileData")]
      public virtual string FileData
      {
         get
         {
            return mFileData;
         }
         set
         {
            if (value == null)
            {
               mFileData = value;
            }
            else
            {
               // Whitespace is trimmed and backslashes become forward slashes, so " a\\b " is
               // stored as "a/b".
               mFileData = value.Trim().Replace('\\', '/');
            }
         }
      }
      
      public FooterFile()
      {
      }
      
      public FooterFile(DateTime lastUpdate, string path)
      {
         // A null, empty or blank path is rejected, all reported as ArgumentNullException.
         if (String.IsNullOrWhiteSpace(path)) throw new ArgumentNullException("path");
         LastUpdatedTime = lastUpdate;
         FileData = path;
      }

      public static void WriteToFile(IEnumerable<FooterFile> details, StreamWriter writer)
      {
         if (details == null) throw new ArgumentNullException("details");
         if (writer == null) throw new ArgumentNullException("writer");
         var ser = new XmlSerializer(typeof(List<FooterFile>));
         // A List is used as it is; any other sequence is copied first because XmlSerializer was
         // built for List<FooterFile>.
         var list = (details as List<FooterFile>) ?? details.ToList<FooterFile>();
         ser.Serialize(writer, list);
      }
      
      public static List<FooterFile> FromStream(Stream stream)
      {
         if (stream == null) throw new ArgumentNullException("stream");
         var ser = new XmlSerializer(typeof(List<FooterFile>));
         return (List<FooterFile>)ser.Deserialize(stream);
      }
   }

   /// <summary>
   /// Assets Files that collects valid uri/response pairs in a file.
   /// </summary>
   public class AssetsFile : IRequestResponseFileMapping
   {
      public const string DEFAULT_FILE_NAME = "assets.xml";

      private const string ASSETS_NODE = "assets";
      private const string START_PAGE_NODE = "startPage";
      private const string FILEDATA_NODE = "fileData";
      private const string HEADER_NODE = "header";
      private const string DATE_CREATED_NODE = "dateCreated";
      private const string DATE_RETRIEVED_NODE = "dateRetrieved";
      private const string SPECIALRESPONSE_NODE = "specialResponse";
      private const string ALWAYS_UPDATE = "alwaysUpdate";
      private const string SERVER_ASSETS = "serverAssets";

      /// <summary>
      /// Gets or sets the URL of the start page
      /// </summary>
      /// <value>The start URL.</value>
      public Uri StartUri { get; set; }

      /// <summary>
      /// Gets or sets the cache response file path for the start page.
      /// </summary>
      /// <value>The cache response file path.</value>
      public string StartPath { get; set; }

      /// <summary>
      /// Gets or sets when this file was created
      /// </summary>
      /// <value>The when this file was created.</value>
      public DateTimeOffset CreateDate { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether to always update the content in this file.
      /// </summary>
      /// <value><c>true</c> if always update; otherwise, <c>false</c>.</value>
      public bool AlwaysUpdate { get; set; }

      public string ServerAsset { get; set; }
      
      /// <summary>
      /// Gets the normalized request url to special response map
      /// </summary>
      /// <value>The request response map.</value>
      public IDictionary<Uri, SpecialResponse> RequestResponseMap { get; protected set; }

      /// <summary>
      /// Gets the normalized request url to file response map
      /// </summary>
      /// <value>The response file map.</value>
      public IDictionary<Uri, IFileData> ResponseFileMap { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="TouchApp.AssetsFile"/> class.
      /// </summary>
      /// <param name="reqResp">Request response map.</param>
      /// <param name="respMap">Response map.</param>
      /// <exception cref="ArgumentNullException">Thrown if either of the mapping arguments were null</exception>
      /// <remarks>Uri mapping in the maps are case sensitive and are compared as uri components. This means the fragment part
      /// of the url is excluded, and http is equivalent to https, In addition the comparison is not case sensitive</remarks>
      public AssetsFile(IDictionary<Uri, SpecialResponse> reqResp, IDictionary<Uri, IFileData> respMap)
      {
         if (reqResp == null) throw new ArgumentNullException("reqResp");
         if (respMap == null) throw new ArgumentNullException("respMap");

         RequestResponseMap = reqResp;
         ResponseFileMap = respMap;
         CreateDate = DateTimeOffset.UtcNow;
      }

      /// <summary>
      /// Creates an empty AssetsFile with no files or special responses
      /// </summary>
      public AssetsFile()
         : this(new Dictionary<Uri, SpecialResponse>(UriComponentComparer.HttpRequestUrl), new Dictionary<Uri, IFileData>(UriComponentComparer.HttpRequestUrl))
      {
      }

      /// <summary>
      /// A null mapping throws NullReferenceException while reading its maps, before the null
      /// checks of the target constructor can run.
      /// </summary>
      public AssetsFile(IRequestResponseFileMapping mapping)
         : this(mapping.RequestResponseMap, mapping.ResponseFileMap)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="GaldaLin.TouchApp.AssetsFile"/> class.
      /// </summary>
      /// <param name="ignored">This parameter is ignored and has no effect</param>
      /// <param name="reqResp">Request response map.</param>
      /// <param name="respMap">Response map.</param>
      /// <exception cref="ArgumentNullException">Thrown if either of the mapping arguments were null</exception>
      /// <remarks>Uri mapping in the maps are case sensitive and are compared as uri components. This means the fragment part
      /// of the url is excluded, and http is equivalent to https, In addition the comparison is not case sensitive</remarks>
      [Obsolete("The BaseUri attribute is no longer used, it is ignored in this constructor for now")]
      public AssetsFile(Uri ignored, IDictionary<Uri, SpecialResponse> reqResp, IDictionary<Uri, IFileData> respMap)
         : this (reqResp, respMap) { }

      /// <summary>
      /// Creates an empty AssetsFile with no file or special responses
      /// </summary>
      /// <param name="ignored">This parameter is ignored and has no effect</param>
      [Obsolete("The BaseUri attribute is no longer used, it is ignored in this constructor for now")]
      public AssetsFile(Uri ignored) : this(){ }

      [Obsolete("The BaseUri attribute is no longer used, it is ignored in this constructor for now")]
      public AssetsFile(Uri ignored, IRequestResponseFileMapping mapping) : this(mapping.RequestResponseMap, mapping.ResponseFileMap) { }

      public virtual void WriteToStream(Stream stream, XmlWriterSettings settings = null, bool asDocument = true)
      {
         if(stream == null) throw new ArgumentNullException("stream");
         // Character checking is switched off by default so that stored headers or paths holding
         // characters invalid in XML do not abort the write. FromStream uses the same setting so
         // such files can be read back. A caller that passes its own settings replaces this
         // default.
         if(settings == null)
         {
            settings = new XmlWriterSettings();
            settings.CheckCharacters = false;
         }

         // Disposing the writer flushes it. Whether the stream itself is closed depends on the
         // settings, and the default leaves it open.
         using(var writer = XmlWriter.Create(stream, settings))
         {
            // asDocument adds the XML declaration around the assets element. Pass false to embed
            // the assets element inside a larger document that is already being written.
            if(asDocument)
            {
               WriteXMLDocument(writer);
            }
            else
            {
               WriteXMLNode(writer);
            }
         }
      }

      public virtual void WriteXMLDocument(XmlWriter writer)
      {
         if(writer == null) throw new ArgumentNullException("writer");
         writer.WriteStartDocument();
         WriteXMLNode(writer);
         writer.WriteEndDocument();
      }

      public virtual void WriteXMLNode(XmlWriter writer)
      {
         if (writer == null) throw new ArgumentNullException("writer");

         writer.WriteStartElement(ASSETS_NODE);

         writer.WriteStartElement(DATE_CREATED_NODE);
         writer.WriteValue(CreateDate);
         writer.WriteEndElement();

         // The startPage element is written only when at least one of its two attributes has a
         // value, and each attribute is left out when null. FromXML treats a missing attribute as
         // null, so the pair round-trips either way.
         if (StartUri != null || StartPath != null)
         {
            writer.WriteStartElement(START_PAGE_NODE);
            if(StartUri != null)
            {
               writer.WriteAttributeString("uri", StartUri.AbsoluteUri);
            }
            if (StartPath != null)
            {
               writer.WriteAttributeString("path", StartPath);
            }
            writer.WriteEndElement();
         }

         // File entries are always written before special responses, but the reader accepts them
         // in any order. Dictionary enumeration order is not guaranteed, so the output order of
         // entries can differ between writes of equal maps.
         foreach(var kv in ResponseFileMap)
         {
            WriteXMLFileData(writer, kv.Value);
         }

         foreach (var kv in RequestResponseMap)
         {
            WriteXMLSpecialResponse(writer, kv.Value);
         }

         writer.WriteEndElement();
      }

      protected virtual void WriteXMLFileData(XmlWriter writer, IFileData fd)
      {
         writer.WriteStartElement(FILEDATA_NODE);
         // Backslashes are turned into forward slashes so a path saved on one platform can be used
         // on another. Example: "pages\\a.html" is written as "pages/a.html".
         writer.WriteAttributeString("path", fd.Path.Replace("\\", "/"));
         writer.WriteAttributeString("uri", fd.ResponseUri.AbsoluteUri);

         writer.WriteStartElement(DATE_RETRIEVED_NODE);
         writer.WriteValue(fd.DateRetrieved);
         writer.WriteEndElement();

         writer.WriteStartElement(ALWAYS_UPDATE);
         writer.WriteValue(fd.AlwaysUpdate);
         writer.WriteEndElement();

         foreach (var kv in fd.Headers)
         {
            writer.WriteStartElement(HEADER_NODE);
            writer.WriteAttributeString("name", kv.Key);
            writer.WriteAttributeString("value", kv.Value);
            writer.WriteEndElement();
         }

         writer.WriteEndElement();
      }

      protected virtual void WriteXMLSpecialResponse(XmlWriter writer, SpecialResponse resp)
      {
         writer.WriteStartElement(SPECIALRESPONSE_NODE);
         // ToString is used here, while file entries use AbsoluteUri, so the stored "for" value
         // can be the unescaped form. It must still parse back as an absolute URI, or FromXML
         // rejects the whole file.
         writer.WriteAttributeString("for", resp.RequestedUri.ToString());
         // The "G" format writes the enum member name, which ReadXMLSpecialResponse parses back
         // case-insensitively.
         writer.WriteAttributeString("type", resp.Type.ToString("G"));
         if(resp.NewUri != null)
         {
            writer.WriteAttributeString("newUri", resp.NewUri.ToString());
         }
         writer.WriteEndElement();
      }

      /// <summary>
      /// Reads an assets file from a stream
      /// </summary>
      /// <param name="stream">Stream to read asset file from.</param>
      /// <param name="settings">Optional Xml Reader Settings</param>
      /// <exception cref="ArgumentNullException">Thrown if the stream was null</exception>
      /// <exception cref="XmlException">Thrown if there is an error with the XML reading the assets file (some exceptions will
      /// specific XmlException subclass types.</exception>
      public static AssetsFile FromStream(Stream stream, XmlReaderSettings settings = null)
      {
         if (stream == null) throw new ArgumentNullException("stream");
         if (settings == null)
         {
            settings = new XmlReaderSettings();
            settings.CheckCharacters = false;
         }

         using (var reader = XmlReader.Create(stream, settings))
         {
            return AssetsFile.FromXML(reader);
         }
      }

      /// <summary>
      /// Reads an Asset file from an XML Stream
      /// </summary>
      /// <param name="reader">The stream to parse the Assets File from</param>
      /// <exception cref="ArgumentNullException">Thrown if the stream was null</exception>
      public static AssetsFile FromXML(XmlReader reader)
      {
         if (reader == null) throw new ArgumentNullException("reader");

         // Both maps use the HTTP request URL comparer, so keys that differ only in what that
         // comparer ignores collapse to one entry.
         var reqResp = new Dictionary<Uri, SpecialResponse>(UriComponentComparer.HttpRequestUrl);
         var respMap = new Dictionary<Uri, IFileData>(UriComponentComparer.HttpRequestUrl);
         Uri startUri = null;
         DateTimeOffset createDate = DateTimeOffset.MinValue;
         string startPath = null;
         bool assetsFile = false;
         bool read = true;
         // The loop keeps a "read" flag because ReadEndElement, ReadSubtree disposal, Skip and the
         // special-response reader already leave the reader on the next node; calling Read again
         // would step over a sibling element. Each branch that has already advanced clears the
         // flag so the next pass inspects the current node instead.
         while(true)
         {
            if (read && !reader.Read()) break;
            read = true;

            // Everything before the first "assets" element is ignored, so a prolog, comments or a
            // wrapping element ahead of it do not matter. Elements nested inside unknown parents
            // are also skipped whole by the default branch, never reaching the switch.
            if(!assetsFile)
            {
               if(reader.NodeType == XmlNodeType.Element && reader.Name == ASSETS_NODE)
               {
                  assetsFile = true;
               }
            }
            else if(reader.NodeType == XmlNodeType.Element)
            {
               switch(reader.Name)
               {
                  case START_PAGE_NODE:
                  {
                     // A missing "uri" attribute leaves startUri null, but a present, malformed
                     // one throws UriFormatException from the Uri constructor rather than an
                     // XmlException. The reader is not advanced here, so the next loop pass reads
                     // into or past the startPage element normally.
                     string raw = reader["uri"];
                     if (raw != null) startUri = new Uri(raw);

                     startPath = reader["path"];
                  }
                     break;
                  case DATE_CREATED_NODE:
                  {
                     // A date that fails to parse is swallowed and createDate stays at
                     // DateTimeOffset.MinValue, so a damaged creation date never stops the rest of
                     // the file from loading. ReadEndElement still runs and will throw if the
                     // content left the reader off the closing tag.
                     reader.ReadStartElement(DATE_CREATED_NODE);
                     try
                     {
                        createDate = reader.ReadContentAsDateTimeOffset();
                     }
                     catch(XmlException) {}
                     catch(InvalidOperationException) {}
                     reader.ReadEndElement();
                     read = false;
                  }
                     break;
                  case FILEDATA_NODE:
                  {
                     FileData fileData;
                     // The subtree reader confines ReadXMLFileData to this one fileData element;
                     // disposing it leaves the outer reader on the element's end tag, which is why
                     // the next pass must not call Read first. A later fileData with the same
                     // normalized response URI replaces the earlier one.
                     using(var sub = reader.ReadSubtree())
                     {
                        fileData = ReadXMLFileData(sub);
                     }
                     respMap[fileData.ResponseUri] = fileData;
                     read = false;
                  }
                     break;
                  case SPECIALRESPONSE_NODE:
                  {
                     // The special-response reader consumes the start element with its own Read,
                     // so the outer loop must not read again. Duplicate "for" URIs that the
                     // comparer treats as equal keep only the last entry.
                     SpecialResponse spr = ReadXMLSpecialResponse(reader);
                     reqResp[spr.RequestedUri] = spr;
                     read = false;
                  }
                     break;
                  default:
                     reader.Skip();
                     read = false;
                     break;
               }
            }
            else if ( reader.NodeType == XmlNodeType.EndElement)
            {
               // Parsing stops at the closing assets tag, so anything after it in the stream is
               // never read. If the stream ends first, whatever was gathered so far is returned
               // without an error.
               if(reader.Name == ASSETS_NODE)
               {
                  break;
               }
            }
         }
         // AlwaysUpdate and ServerAsset are not restored here, so they come back false and null
         // regardless of what wrote the file.
         return new AssetsFile(reqResp, respMap) {StartUri = startUri, CreateDate = createDate, StartPath = startPath};
      }

      /// <summary>
      /// Reads the XML Special Response from the given XMLReader
      /// </summary>
      /// <param name="reader">The xml reader to read the special response from</param>
      /// <returns>The new special response read from the stream</returns>
      /// <exception cref="ArgumentNullException">If reader is null</exception>
      protected static SpecialResponse ReadXMLSpecialResponse(XmlReader reader)
      {
         if (reader == null) throw new ArgumentNullException("reader");
         do
         {
            // Nodes before the specialResponse element are passed over; if none is found before
            // the reader ends, the method returns null and the caller would then index the
            // dictionary with a null key.
            if (reader.NodeType != XmlNodeType.Element || reader.Name != SPECIALRESPONSE_NODE) continue;

            var uriRaw = reader["for"];
            Uri reqUri = null;
            // TryCreate fails on a null string, so a missing "for" attribute and an unparsable one
            // raise the same XmlException.
            if (!Uri.TryCreate(uriRaw, UriKind.Absolute, out reqUri))
            {
               throw MakeXmlException(string.Format("'for' attribute on specialResponse is missing or has an invalid value {0}", uriRaw), reader, null);
            }

            var typeRaw = reader["type"];
            if (typeRaw == null) throw MakeXmlException("'type' attribute is missing from specialResponse node", reader, null);
            SpecialResponseType respType;
            // Matching is case-insensitive and Enum.TryParse also accepts numeric text, so
            // "redirect", "Redirect" or a digit string all parse. A number outside the defined
            // members is still accepted.
            if (!Enum.TryParse<SpecialResponseType>(typeRaw, true, out respType)) throw MakeXmlException("'type' attribute on specialResponse has an invalid value '" + typeRaw + "'", reader, null);

            uriRaw = reader["newUri"];
            Uri newRespUrl = null;
            if ((uriRaw != null) && !Uri.TryCreate(uriRaw, UriKind.Absolute, out newRespUrl))
            {
               throw MakeXmlException("'newUri' attribute on specialResponse has an invalid URI: " + uriRaw, reader);
            }

            // Moves off the start element so the caller sees the following node; this assumes the
            // element is empty, as written by WriteXMLSpecialResponse.
            reader.Read();

            return new SpecialResponse(reqUri, respType, newRespUrl);
         } while (reader.Read());
         return null;
      }

      /// <summary>
      /// Reads the XML file data from the given XmlReader
      /// </summary>
      /// <param name="reader">The xmlreader to read the file data from</param>
      /// <returns>The FileData instance read from the stream</returns>
      /// <exception cref="ArgumentNullException">Thrown if reader is null</exception>
      /// <exception cref="XmlException">Thrown if there was an error with the XML file itself</exception>
      protected static FileData ReadXMLFileData(XmlReader reader)
      {
         if (reader == null) throw new ArgumentNullException("reader");
         do
         {
            // IsStartElement moves past whitespace and comments to the next content node before
            // testing the name, so leading non-element nodes are tolerated.
            if (!reader.IsStartElement(FILEDATA_NODE)) continue;

               var pathRaw = reader["path"];
               if (pathRaw == null)
               {
                  throw MakeXmlException("path attribute missing on filedata node", reader);
               }
               var uriRaw = reader["uri"];
               if (uriRaw == null)
               {
                  throw MakeXmlException("uri attribute missing on filedata node", reader);
               }
               Uri uri = null;
               if (!Uri.TryCreate(uriRaw, UriKind.Absolute, out uri))
               {
                  throw MakeXmlException("uri attribute on filenode is invalid: " + uriRaw, reader);
               }

               // Both required attributes are read before this call because ReadStartElement moves
               // past the element and its attributes are no longer reachable afterwards.
               reader.ReadStartElement(FILEDATA_NODE);

               var headers = new Dictionary<string, string>(FileData.HEADER_COMPARER);
               DateTimeOffset? dateRetrieved = null;
               var alwaysUpdate = false;
            
               // Starts false because ReadStartElement already left the reader on the first child.
               // Sibling branches clear it again after consuming a child fully, matching the flag
               // pattern in FromXML.
               bool read = false;
               while (true)
               {
                  if (read && !reader.Read()) break;
                  read = true;
                  
                  // Text, whitespace and end tags are stepped over; the loop finishes only when
                  // the subtree reader runs out of nodes, which is why FromXML hands this method a
                  // subtree.
                  if (reader.NodeType != XmlNodeType.Element) continue;
                  
                  switch (reader.Name)
                  {
                     case HEADER_NODE:
                     {
                        var name = reader["name"];
                        var value = reader["value"];
                        if (name == null) throw MakeXmlException("header element is missing name attribute", reader);
                        if (value == null) throw MakeXmlException("header element is missing value attribute", reader);
                        // Header names are compared with FileData.HEADER_COMPARER, and a repeated
                        // name keeps the last value. A header element is left with Read, not Skip,
                        // so its children, if any, are visited as ordinary nodes.
                        headers[name] = value;
                     }
                        continue;
                     case DATE_RETRIEVED_NODE:
                     {
                        reader.ReadStartElement(DATE_RETRIEVED_NODE);
                        // Unlike the creation date, a bad dateRetrieved value is not caught here
                        // and propagates out of the load.
                        dateRetrieved = reader.ReadContentAsDateTimeOffset();
                        reader.ReadEndElement();
                        read = false;
                     }
                        continue;
                     case ALWAYS_UPDATE:
                     {
                        reader.ReadStartElement(ALWAYS_UPDATE);
                        alwaysUpdate = reader.ReadContentAsBoolean();
                        reader.ReadEndElement();
                        read = false;
                     }
                        continue;
                  }
                  // Unknown child elements are skipped whole, so extra data added to a fileData
                  // node does not break older readers.
                  reader.Skip();
                  read = false;
               }

               // dateRetrieved is the only required child; alwaysUpdate falls back to false and
               // headers to an empty dictionary.
               if (dateRetrieved == null)
               {
                  throw MakeXmlException("fileNode has no dateRetrieved child node", reader);
               }

               return new FileData(pathRaw, uri, headers, dateRetrieved.Value, alwaysUpdate);
         } while (reader.Read());
         return null;
      }      

      /// <summary>
      /// Line and position are attached only when the reader exposes IXmlLineInfo, so messages from
      /// the subtree reader or a plain stream can still point at the offending spot.
      /// </summary>
      protected static XmlException MakeXmlException(string msg, XmlReader reader, Exception inner = null)
      {
         var lineInfo = reader as IXmlLineInfo;
         if (lineInfo == null)
         {
            return new XmlException(msg, inner);
         }
         return new XmlException(msg, inner, lineInfo.LineNumber, lineInfo.LinePosition);
      }
   }
}
