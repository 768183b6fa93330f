#pragma warning disable 1591

namespace GaldaLin.TouchApp.Viewer.Android.Webservice {
    
    
    /// <summary>
    /// Serializable allows runtime serialization, DebuggerStepThrough makes the debugger step over
    /// the trivial accessors, DesignerCategory("code") opens the class as code rather than in a
    /// designer, and XmlType places the type in the stated XML namespace. Every type in this
    /// namespace carries the same four attributes. XmlSerializer matches elements by namespace as
    /// well as name, so changing the namespace string stops incoming elements from binding, and
    /// they are then dropped silently instead of raising an error.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ApplicationPropertiesView {
        
        /// <summary>
        /// Id and ApplicationId are value types, so XmlSerializer always writes them, even at 0,
        /// and reads them back as 0 when the element is missing.
        /// </summary>
        private int idField;
        
        private int applicationIdField;
        
        private BasePropertiesView basePropertiesField;
        
        private AndroidPropertiesView androidPropertiesField;
        
        private IOSPropertiesView iOSPropertiesField;
        
        private ApplicationFooterView footerField;
        
        /// <summary>
        /// XmlSerializer writes elements in the order the public properties are declared, so moving
        /// a property in any of these types changes the element order of the XML it produces.
        /// </summary>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int ApplicationId {
            get {
                return this.applicationIdField;
            }
            set {
                this.applicationIdField = value;
            }
        }
        
        /// <summary>
        /// Assigning a nested object stores the reference itself, so later changes made through
        /// that object also show up here; a null value is left out of the output entirely.
        /// </summary>
        public BasePropertiesView BaseProperties {
            get {
                return this.basePropertiesField;
            }
            set {
                this.basePropertiesField = value;
            }
        }
        
        public AndroidPropertiesView AndroidProperties {
            get {
                return this.androidPropertiesField;
            }
            set {
                this.androidPropertiesField = value;
            }
        }
        
        public IOSPropertiesView IOSProperties {
            get {
                return this.iOSPropertiesField;
            }
            set {
                this.iOSPropertiesField = value;
            }
        }
        
        public ApplicationFooterView Footer {
            get {
                return this.footerField;
            }
            set {
                this.footerField = value;
            }
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class BasePropertiesView {
        
        private string webIconField;
        
        private string splashLoadingTextField;
        
        private string descriptionField;
        
        /// <summary>
        /// Starts null here, whereas AppInfoRoot.Orientation starts as "auto"; a value copied
        /// between the two types must be set explicitly to keep that default.
        /// </summary>
        private string orientationField;
        
        private string userAgentField;
        
        /// <summary>
        /// MobileView, EnableZoom and ExternalLinkOpenType start false in this type but true in
        /// AppInfoRoot, so filling one type from a fresh instance of the other changes these three
        /// flags unless each is copied over.
        /// </summary>
        private bool mobileViewField;
        
        private bool enableZoomField;
        
        private bool enableZoomUIField;
        
        private bool externalLinkOpenTypeField;
        
        private bool useAppNotchField;
        
        /// <summary>
        /// A plain int with no unit or range enforced; the setter accepts any value, negatives
        /// included, and a missing element reads as 0.
        /// </summary>
        private int maxAppSizeField;
        
        public string WebIcon {
            get {
                return this.webIconField;
            }
            set {
                this.webIconField = value;
            }
        }
        
        public string SplashLoadingText {
            get {
                return this.splashLoadingTextField;
            }
            set {
                this.splashLoadingTextField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public string Orientation {
            get {
                return this.orientationField;
            }
            set {
                this.orientationField = value;
            }
        }
        
        public string UserAgent {
            get {
                return this.userAgentField;
            }
            set {
                this.userAgentField = value;
            }
        }
        
        public bool MobileView {
            get {
                return this.mobileViewField;
            }
            set {
                this.mobileViewField = value;
            }
        }
        
        public bool EnableZoom {
            get {
                return this.enableZoomField;
            }
            set {
                this.enableZoomField = value;
            }
        }
        
        public bool EnableZoomUI {
            get {
                return this.enableZoomUIField;
            }
            set {
                this.enableZoomUIField = value;
            }
        }
        
        public bool ExternalLinkOpenType {
            get {
                return this.externalLinkOpenTypeField;
            }
            set {
                this.externalLinkOpenTypeField = value;
            }
        }
        
        public bool UseAppNotch {
            get {
                return this.useAppNotchField;
            }
            set {
                this.useAppNotchField = value;
            }
        }
        
        public int MaxAppSize {
            get {
                return this.maxAppSizeField;
            }
            set {
                this.maxAppSizeField = value;
            }
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class LogPublishView {
        
        private int idField;
        
        private int applicationIdField;
        
        /// <summary>
        /// A new instance and a missing element both give false, so an absent flag cannot be told
        /// apart from an entry marked incomplete.
        /// </summary>
        private bool isCompleteField;
        
        private string statusMessageField;
        
        private string typeField;
        
        /// <summary>
        /// DateTime is a value type, so the element is always written, and a missing element leaves
        /// DateTime.MinValue. XmlSerializer writes it as xs:dateTime, and the value's Kind decides
        /// whether the text carries an offset: Utc adds Z, Local adds the local offset, and
        /// Unspecified adds none.
        /// </summary>
        private System.DateTime createDateField;
        
        private string emailField;
        
        private int memberIdField;
        
        /// <summary>
        /// Stored as a plain string; no path or URI format is checked.
        /// </summary>
        private string buildFTPPathField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int ApplicationId {
            get {
                return this.applicationIdField;
            }
            set {
                this.applicationIdField = value;
            }
        }
        
        public bool IsComplete {
            get {
                return this.isCompleteField;
            }
            set {
                this.isCompleteField = value;
            }
        }
        
        public string StatusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
            }
        }
        
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public System.DateTime CreateDate {
            get {
                return this.createDateField;
            }
            set {
                this.createDateField = value;
            }
        }
        
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        public int MemberId {
            get {
                return this.memberIdField;
            }
            set {
                this.memberIdField = value;
            }
        }
        
        public string BuildFTPPath {
            get {
                return this.buildFTPPathField;
            }
            set {
                this.buildFTPPathField = value;
            }
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class AppInfoRoot {
        
        private string webUrlField;
        
        /// <summary>
        /// XmlSerializer writes the enum by its member name, so renaming an enum member changes the
        /// XML text and breaks reading of older documents.
        /// </summary>
        private BuildType buildField;
        
        private string orientationField;
        
        private string userAgentField;
        
        private bool mobileViewField;
        
        private bool isActiveField;
        
        private bool canPreviewField;
        
        private string disabledUriField;
        
        private bool enableZoomField;
        
        private bool enableZoomUIField;
        
        private bool externalLinkOpenTypeField;
        
        private string memberEmailField;
        
        private string splashImgNameField;
        
        private string gProjectNumberField;
        
        /// <summary>
        /// AzureConnectionString and AzureHubPath are plain strings; NotificationHubView has a
        /// ConnectionString and HubPath pair of the same shape, but this type holds no reference to
        /// it and nothing here copies between them.
        /// </summary>
        private string azureConnectionStringField;
        
        private string footerBaseUriField;

        private string azureHubPathField;
        
        private int memberIdField;
        
        /// <summary>
        /// On reading, XmlSerializer puts child elements that match no other member into this
        /// array, and writes them back on serialization, so unrecognised content survives a
        /// read-modify-write. It stays null when no such elements appear.
        /// </summary>
        private System.Xml.XmlElement[] anyField;
        
        private int appTypeField;
        
        private int idField;
        
        private int versionField;
        
        /// <summary>
        /// Sets starting values that mirror the DefaultValue attributes on Build, Orientation,
        /// MobileView, IsActive, CanPreview, EnableZoom, ExternalLinkOpenType, appType and version.
        /// XmlSerializer skips writing a member equal to its DefaultValue and leaves absent members
        /// untouched on reading, so a skipped value comes back only because this constructor set
        /// it. If one side changes without the other, the value flips on a round trip. For example,
        /// with version at 1 the attribute is omitted, and reading yields 1 again from this
        /// constructor.
        /// </summary>
        public AppInfoRoot() {
            this.buildField = BuildType.Normal;
            this.orientationField = "auto";
            this.mobileViewField = true;
            this.isActiveField = true;
            this.canPreviewField = true;

            this.enableZoomField = true;
            this.externalLinkOpenTypeField = true;
            this.appTypeField = 1;
            this.versionField = 1;
        }
        
        /// <summary>
        /// DataType anyURI gives the element the xs:anyURI schema type while the property remains
        /// an ordinary string; the setter does no address checking.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string WebUrl {
            get {
                return this.webUrlField;
            }
            set {
                this.webUrlField = value;
            }
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(BuildType.Normal)]
        public BuildType Build {
            get {
                return this.buildField;
            }
            set {
                this.buildField = value;
            }
        }
        
        /// <summary>
        /// XmlSerializer compares with exact, case-sensitive string equality, so "auto" is omitted
        /// from the output but "Auto" or "AUTO" is written out.
        /// </summary>
        [global::System.ComponentModel.DefaultValueAttribute("auto")]
        public string Orientation {
            get {
                return this.orientationField;
            }
            set {
                this.orientationField = value;
            }
        }
        
        public string UserAgent {
            get {
                return this.userAgentField;
            }
            set {
                this.userAgentField = value;
            }
        }
        
        /// <summary>
        /// Only false is written for this flag; true is omitted and restored by the constructor on
        /// reading. IsActive, CanPreview, EnableZoom and ExternalLinkOpenType follow the same rule.
        /// </summary>
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool MobileView {
            get {
                return this.mobileViewField;
            }
            set {
                this.mobileViewField = value;
            }
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanPreview {
            get {
                return this.canPreviewField;
            }
            set {
                this.canPreviewField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string DisabledUri {
            get {
                return this.disabledUriField;
            }
            set {
                this.disabledUriField = value;
            }
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool EnableZoom {
            get {
                return this.enableZoomField;
            }
            set {
                this.enableZoomField = value;
            }
        }
        
        /// <summary>
        /// Has no DefaultValue and no constructor assignment, so unlike EnableZoom it starts false
        /// and is always written.
        /// </summary>
        public bool EnableZoomUI {
            get {
                return this.enableZoomUIField;
            }
            set {
                this.enableZoomUIField = value;
            }
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool ExternalLinkOpenType {
            get {
                return this.externalLinkOpenTypeField;
            }
            set {
                this.externalLinkOpenTypeField = value;
            }
        }
        
        public string MemberEmail {
            get {
                return this.memberEmailField;
            }
            set {
                this.memberEmailField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string SplashImgName {
            get {
                return this.splashImgNameField;
            }
            set {
                this.splashImgNameField = value;
            }
        }
        
        /// <summary>
        /// Typed xs:positiveInteger in the schema but held as a string, so the digits are kept
        /// exactly as given, leading zeros included, and this property checks no range.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="positiveInteger")]
        public string GProjectNumber {
            get {
                return this.gProjectNumberField;
            }
            set {
                this.gProjectNumberField = value;
            }
        }
        
        public string AzureConnectionString {
            get {
                return this.azureConnectionStringField;
            }
            set {
                this.azureConnectionStringField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string FooterBaseUri {
            get {
                return this.footerBaseUriField;
            }
            set {
                this.footerBaseUriField = value;
            }
        }

        public string AzureHubPath {
            get {
                return this.azureHubPathField;
            }
            set {
                this.azureHubPathField = value;
            }
        }
        
        /// <summary>
        /// Always written, and read as 0 when absent.
        /// </summary>
        public int MemberId {
            get {
                return this.memberIdField;
            }
            set {
                this.memberIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        /// <summary>
        /// Written as an attribute of the record's element, named exactly as the property is cased
        /// (appType). It is omitted when the value is 1.
        /// </summary>
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        [global::System.ComponentModel.DefaultValueAttribute(1)]
        public int appType {
            get {
                return this.appTypeField;
            }
            set {
                this.appTypeField = value;
            }
        }
        
        /// <summary>
        /// Has no DefaultValue, so the id attribute is always written, as 0 for a new instance.
        /// </summary>
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public int id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <summary>
        /// Follows the same rule as appType: omitted at 1 and read back as 1 from the constructor.
        /// Any other value, 0 included, is written.
        /// </summary>
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        [global::System.ComponentModel.DefaultValueAttribute(1)]
        public int version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class NotificationHubView {
        
        private int idField;
        
        private string hubPathField;
        
        private string listenKeyNameField;
        
        private string listenKeyValueField;
        
        /// <summary>
        /// A missing Active element reads as false, the same as a record explicitly marked
        /// inactive.
        /// </summary>
        private bool activeField;
        
        private int azureNamespaceIdField;
        
        private string connectionStringField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string HubPath {
            get {
                return this.hubPathField;
            }
            set {
                this.hubPathField = value;
            }
        }
        
        public string ListenKeyName {
            get {
                return this.listenKeyNameField;
            }
            set {
                this.listenKeyNameField = value;
            }
        }
        
        public string ListenKeyValue {
            get {
                return this.listenKeyValueField;
            }
            set {
                this.listenKeyValueField = value;
            }
        }
        
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        public int AzureNamespaceId {
            get {
                return this.azureNamespaceIdField;
            }
            set {
                this.azureNamespaceIdField = value;
            }
        }
        
        public string ConnectionString {
            get {
                return this.connectionStringField;
            }
            set {
                this.connectionStringField = value;
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class MixedPropertiesView {
        
        /// <summary>
        /// The image and screenshot members are plain strings named by pixel size; this type does
        /// not check that a value refers to an image of that size.
        /// </summary>
        private string image180x180Field;
        
        private string imageSplashField;
        
        private string image512x512Field;
        
        private string image1024x500Field;
        
        private string image1024x1024Field;
        
        private string screenShot480x800Field;
        
        private string screenShot320x480Field;
        
        private string screenShot640x960Field;
        
        private string screenShot640x1136Field;
        
        private string screenShot750x1334Field;
        
        private string screenShot1242x2208Field;
        
        private string screenShot1536x2048Field;
        
        private string phoneField;
        
        private string supportSiteField;
        
        private string supportEmailField;
        
        private string videoUrlField;
        
        private string promoTextField;
        
        private string copyrightField;
        
        private string versionNameField;
        
        private string versionNumberField;
        
        private string aliasNameField;
        
        private string aliasPasswordField;
        
        private string distributionProfileField;
        
        private string distributionCertificateField;
        
        private string certificatePasswordField;
        
        private string keyStoreFileUrlField;
        
        private string keyStorePasswordField;
        
        private string categoryField;
        
        private string secondCategoryField;
        
        private string keywordsField;
        
        /// <summary>
        /// Named PackageName here while AndroidPropertiesView uses PkgName, and SecondCategory here
        /// while IOSPropertiesView uses SecondaryCategory. Mapping by property name, or by XML
        /// element name, misses these pairs.
        /// </summary>
        private string packageNameField;
        
        public string Image180x180 {
            get {
                return this.image180x180Field;
            }
            set {
                this.image180x180Field = value;
            }
        }
        
        public string ImageSplash {
            get {
                return this.imageSplashField;
            }
            set {
                this.imageSplashField = value;
            }
        }
        
        public string Image512x512 {
            get {
                return this.image512x512Field;
            }
            set {
                this.image512x512Field = value;
            }
        }
        
        public string Image1024x500 {
            get {
                return this.image1024x500Field;
            }
            set {
                this.image1024x500Field = value;
            }
        }
        
        public string Image1024x1024 {
            get {
                return this.image1024x1024Field;
            }
            set {
                this.image1024x1024Field = value;
            }
        }
        
        public string ScreenShot480x800 {
            get {
                return this.screenShot480x800Field;
            }
            set {
                this.screenShot480x800Field = value;
            }
        }
        
        public string ScreenShot320x480 {
            get {
                return this.screenShot320x480Field;
            }
            set {
                this.screenShot320x480Field = value;
            }
        }
        
        public string ScreenShot640x960 {
            get {
                return this.screenShot640x960Field;
            }
            set {
                this.screenShot640x960Field = value;
            }
        }
        
        public string ScreenShot640x1136 {
            get {
                return this.screenShot640x1136Field;
            }
            set {
                this.screenShot640x1136Field = value;
            }
        }
        
        public string ScreenShot750x1334 {
            get {
                return this.screenShot750x1334Field;
            }
            set {
                this.screenShot750x1334Field = value;
            }
        }
        
        public string ScreenShot1242x2208 {
            get {
                return this.screenShot1242x2208Field;
            }
            set {
                this.screenShot1242x2208Field = value;
            }
        }
        
        public string ScreenShot1536x2048 {
            get {
                return this.screenShot1536x2048Field;
            }
            set {
                this.screenShot1536x2048Field = value;
            }
        }
        
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        public string SupportSite {
            get {
                return this.supportSiteField;
            }
            set {
                this.supportSiteField = value;
            }
        }
        
        public string SupportEmail {
            get {
                return this.supportEmailField;
            }
            set {
                this.supportEmailField = value;
            }
        }
        
        public string VideoUrl {
            get {
                return this.videoUrlField;
            }
            set {
                this.videoUrlField = value;
            }
        }
        
        public string PromoText {
            get {
                return this.promoTextField;
            }
            set {
                this.promoTextField = value;
            }
        }
        
        public string Copyright {
            get {
                return this.copyrightField;
            }
            set {
                this.copyrightField = value;
            }
        }
        
        public string VersionName {
            get {
                return this.versionNameField;
            }
            set {
                this.versionNameField = value;
            }
        }
        
        public string VersionNumber {
            get {
                return this.versionNumberField;
            }
            set {
                this.versionNumberField = value;
            }
        }
        
        public string AliasName {
            get {
                return this.aliasNameField;
            }
            set {
                this.aliasNameField = value;
            }
        }
        
        public string AliasPassword {
            get {
                return this.aliasPasswordField;
            }
            set {
                this.aliasPasswordField = value;
            }
        }

        public string DistributionProfile {
            get {
                return this.distributionProfileField;
            }
            set {
                this.distributionProfileField = value;
            }
        }
        
        public string DistributionCertificate {
            get {
                return this.distributionCertificateField;
            }
            set {
                this.distributionCertificateField = value;
            }
        }
        
        public string CertificatePassword {
            get {
                return this.certificatePasswordField;
            }
            set {
                this.certificatePasswordField = value;
            }
        }
        
        public string KeyStoreFileUrl {
            get {
                return this.keyStoreFileUrlField;
            }
            set {
                this.keyStoreFileUrlField = value;
            }
        }
        
        public string KeyStorePassword {
            get {
                return this.keyStorePasswordField;
            }
            set {
                this.keyStorePasswordField = value;
            }
        }
        
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        public string SecondCategory {
            get {
                return this.secondCategoryField;
            }
            set {
                this.secondCategoryField = value;
            }
        }
        
        public string Keywords {
            get {
                return this.keywordsField;
            }
            set {
                this.keywordsField = value;
            }
        }
        
        public string PackageName {
            get {
                return this.packageNameField;
            }
            set {
                this.packageNameField = value;
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class IOSPropertiesView {
        
        private string bundleIdentifierField;
        
        private string copyrightField;
        
        /// <summary>
        /// Version is a string and VersionNumber an int, set independently; nothing here keeps the
        /// two in step.
        /// </summary>
        private string versionField;
        
        private string supportEmailField;
        
        private string supportSiteField;
        
        private string marketingUrlField;
        
        private string keywordsField;
        
        private string distributionProfileField;
        
        private string distributionCertificateField;
        
        private string certificatePasswordField;
        
        private string phoneField;
        
        private int versionNumberField;
        
        private string image180x180Field;
        
        private string image1024x1024Field;
        
        private string imageSplashField;
        
        private string screenShot640x960Field;
        
        private string screenShot640x1136Field;
        
        private string screenShot750x1334Field;
        
        private string screenShot1242x2208Field;
        
        private string screenShot1536x2048Field;
        
        private string primaryCategoryField;
        
        private string secondaryCategoryField;
        
        private string userNameField;
        
        private string passwordField;
        
        private bool disableShineField;
        
        public string BundleIdentifier {
            get {
                return this.bundleIdentifierField;
            }
            set {
                this.bundleIdentifierField = value;
            }
        }
        
        public string Copyright {
            get {
                return this.copyrightField;
            }
            set {
                this.copyrightField = value;
            }
        }
        
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public string SupportEmail {
            get {
                return this.supportEmailField;
            }
            set {
                this.supportEmailField = value;
            }
        }
        
        public string SupportSite {
            get {
                return this.supportSiteField;
            }
            set {
                this.supportSiteField = value;
            }
        }
        
        public string MarketingUrl {
            get {
                return this.marketingUrlField;
            }
            set {
                this.marketingUrlField = value;
            }
        }
        
        public string Keywords {
            get {
                return this.keywordsField;
            }
            set {
                this.keywordsField = value;
            }
        }
        
        public string DistributionProfile {
            get {
                return this.distributionProfileField;
            }
            set {
                this.distributionProfileField = value;
            }
        }
        
        public string DistributionCertificate {
            get {
                return this.distributionCertificateField;
            }
            set {
                this.distributionCertificateField = value;
            }
        }
        
        public string CertificatePassword {
            get {
                return this.certificatePasswordField;
            }
            set {
                this.certificatePasswordField = value;
            }
        }
        
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        public int VersionNumber {
            get {
                return this.versionNumberField;
            }
            set {
                this.versionNumberField = value;
            }
        }
        
        public string Image180x180 {
            get {
                return this.image180x180Field;
            }
            set {
                this.image180x180Field = value;
            }
        }
        
        public string Image1024x1024 {
            get {
                return this.image1024x1024Field;
            }
            set {
                this.image1024x1024Field = value;
            }
        }
        
        public string ImageSplash {
            get {
                return this.imageSplashField;
            }
            set {
                this.imageSplashField = value;
            }
        }
        
        public string ScreenShot640x960 {
            get {
                return this.screenShot640x960Field;
            }
            set {
                this.screenShot640x960Field = value;
            }
        }
        
        public string ScreenShot640x1136 {
            get {
                return this.screenShot640x1136Field;
            }
            set {
                this.screenShot640x1136Field = value;
            }
        }
        
        public string ScreenShot750x1334 {
            get {
                return this.screenShot750x1334Field;
            }
            set {
                this.screenShot750x1334Field = value;
            }
        }
        
        public string ScreenShot1242x2208 {
            get {
                return this.screenShot1242x2208Field;
            }
            set {
                this.screenShot1242x2208Field = value;
            }
        }
        
        public string ScreenShot1536x2048 {
            get {
                return this.screenShot1536x2048Field;
            }
            set {
                this.screenShot1536x2048Field = value;
            }
        }
        
        public string PrimaryCategory {
            get {
                return this.primaryCategoryField;
            }
            set {
                this.primaryCategoryField = value;
            }
        }
        
        public string SecondaryCategory {
            get {
                return this.secondaryCategoryField;
            }
            set {
                this.secondaryCategoryField = value;
            }
        }
        
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        public bool DisableShine {
            get {
                return this.disableShineField;
            }
            set {
                this.disableShineField = value;
            }
        }
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class AndroidPropertiesView {
        
        private string categoryField;
        
        private string aliasNameField;
        
        private string aliasPasswordField;

        private string phoneField;
        
        private string supportEmailField;
        
        private string supportSiteField;
        
        private string promoGraphicField;
        
        private string featureGraphicField;
        
        private string videoUrlField;
        
        private string versionNameField;
        
        private string pkgNameField;
        
        private string promoTextField;
        
        private string keyStoreFileUrlField;
        
        private string keyStorePasswordField;
        
        private string imageSplashField;
        
        private string image180x180Field;
        
        private string image1024x500Field;
        
        private string image512x512Field;
        
        private string screenShot480x800Field;
        
        private string screenShot320x480Field;
        
        private string versionNumberField;
        
        /// <summary>
        /// A plain string without the positiveInteger typing that AppInfoRoot.GProjectNumber
        /// carries, so the two have different XML schema types even when they hold the same digits.
        /// </summary>
        private string googleProjectNumberField;
        
        private string gCMAPIField;
        
        private bool useANKeystoreField;
        
        /// <summary>
        /// Starts UseANKeystore as true to match its DefaultValue(true), so XmlSerializer writes
        /// the element only when it is false, and a missing element reads back as true rather than
        /// the usual false. Dropping this assignment while keeping the attribute would turn an
        /// unwritten true into false on read.
        /// </summary>
        public AndroidPropertiesView() {
            this.useANKeystoreField = true;
        }
        
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        public string AliasName {
            get {
                return this.aliasNameField;
            }
            set {
                this.aliasNameField = value;
            }
        }
        
        public string AliasPassword {
            get {
                return this.aliasPasswordField;
            }
            set {
                this.aliasPasswordField = value;
            }
        }
        
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        public string SupportEmail {
            get {
                return this.supportEmailField;
            }
            set {
                this.supportEmailField = value;
            }
        }
        
        public string SupportSite {
            get {
                return this.supportSiteField;
            }
            set {
                this.supportSiteField = value;
            }
        }
        
        public string PromoGraphic {
            get {
                return this.promoGraphicField;
            }
            set {
                this.promoGraphicField = value;
            }
        }
        
        public string FeatureGraphic {
            get {
                return this.featureGraphicField;
            }
            set {
                this.featureGraphicField = value;
            }
        }
        
        public string VideoUrl {
            get {
                return this.videoUrlField;
            }
            set {
                this.videoUrlField = value;
            }
        }
        
        public string VersionName {
            get {
                return this.versionNameField;
            }
            set {
                this.versionNameField = value;
            }
        }
        
        public string PkgName {
            get {
                return this.pkgNameField;
            }
            set {
                this.pkgNameField = value;
            }
        }
        
        public string PromoText {
            get {
                return this.promoTextField;
            }
            set {
                this.promoTextField = value;
            }
        }
        
        public string KeyStoreFileUrl {
            get {
                return this.keyStoreFileUrlField;
            }
            set {
                this.keyStoreFileUrlField = value;
            }
        }
        
        public string KeyStorePassword {
            get {
                return this.keyStorePasswordField;
            }
            set {
                this.keyStorePasswordField = value;
            }
        }
        
        public string ImageSplash {
            get {
                return this.imageSplashField;
            }
            set {
                this.imageSplashField = value;
            }
        }
        
        public string Image180x180 {
            get {
                return this.image180x180Field;
            }
            set {
                this.image180x180Field = value;
            }
        }
        
        public string Image1024x500 {
            get {
                return this.image1024x500Field;
            }
            set {
                this.image1024x500Field = value;
            }
        }
        
        public string Image512x512 {
            get {
                return this.image512x512Field;
            }
            set {
                this.image512x512Field = value;
            }
        }
        
        public string ScreenShot480x800 {
            get {
                return this.screenShot480x800Field;
            }
            set {
                this.screenShot480x800Field = value;
            }
        }
        
        public string ScreenShot320x480 {
            get {
                return this.screenShot320x480Field;
            }
            set {
                this.screenShot320x480Field = value;
            }
        }
        
        public string VersionNumber {
            get {
                return this.versionNumberField;
            }
            set {
                this.versionNumberField = value;
            }
        }
        
        public string GoogleProjectNumber {
            get {
                return this.googleProjectNumberField;
            }
            set {
                this.googleProjectNumberField = value;
            }
        }
        
        public string GCMAPI {
            get {
                return this.gCMAPIField;
            }
            set {
                this.gCMAPIField = value;
            }
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(true)]
        public bool UseANKeystore {
            get {
                return this.useANKeystoreField;
            }
            set {
                this.useANKeystoreField = value;
            }
        }
    }
}

#pragma warning restore 1591
