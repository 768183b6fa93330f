#pragma warning disable 1591

namespace GaldaLin.TouchApp.Viewer.Android.Webservice {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ApplicationView {
        
        private int idField;
        
        private int memberIdField;
        
        private bool isReadyField;
        
        private bool isConvertedField;
        
        private string nameField;
        
        private string webUrlField;
        
        private string rootPageField;
        
        private int appTypeField;
        
        private string aPIKeyField;
        
        private string passwordField;
        
        private string fileNameField;
        
        private ApplicationPropertiesView propertiesField;
        
        private MixedPropertiesView mixedProperitesField;
        
        private NotificationHubView notificationHubField;
        
        private bool isActiveField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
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
        
        public bool IsReady {
            get {
                return this.isReadyField;
            }
            set {
                this.isReadyField = value;
            }
        }
        
        public bool IsConverted {
            get {
                return this.isConvertedField;
            }
            set {
                this.isConvertedField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string WebUrl {
            get {
                return this.webUrlField;
            }
            set {
                this.webUrlField = value;
            }
        }
        
        public string RootPage {
            get {
                return this.rootPageField;
            }
            set {
                this.rootPageField = value;
            }
        }
        
        public int AppType {
            get {
                return this.appTypeField;
            }
            set {
                this.appTypeField = value;
            }
        }
        
        public string APIKey {
            get {
                return this.aPIKeyField;
            }
            set {
                this.aPIKeyField = value;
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
        
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        public ApplicationPropertiesView Properties {
            get {
                return this.propertiesField;
            }
            set {
                this.propertiesField = value;
            }
        }
        
        public MixedPropertiesView MixedProperites {
            get {
                return this.mixedProperitesField;
            }
            set {
                this.mixedProperitesField = value;
            }
        }
        
        public NotificationHubView NotificationHub {
            get {
                return this.notificationHubField;
            }
            set {
                this.notificationHubField = value;
            }
        }
        
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
    }
}

#pragma warning restore 1591
