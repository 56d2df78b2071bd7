namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class DownloadLocationInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.Nullable<System.DateTime> expirationUtcField;
        
        private CreatorInfo creatorInfoField;
        
        private System.Nullable<long> mediaSizeField;
        
        private HashInfo[] hashInfoField;
        
        private string mediaLabelField;
        
        private bool trustedDownloadField;
        
        private MediaId mediaIdField;
        
        private string downloadUrlField;
        
        private bool isCloudField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ExpirationUtc {
            get {
                return this.expirationUtcField;
            }
            set {
                this.expirationUtcField = value;
                this.RaisePropertyChanged("ExpirationUtc");
            }
        }
        
        public CreatorInfo CreatorInfo {
            get {
                return this.creatorInfoField;
            }
            set {
                this.creatorInfoField = value;
                this.RaisePropertyChanged("CreatorInfo");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<long> MediaSize {
            get {
                return this.mediaSizeField;
            }
            set {
                this.mediaSizeField = value;
                this.RaisePropertyChanged("MediaSize");
            }
        }
        
        public HashInfo[] HashInfo {
            get {
                return this.hashInfoField;
            }
            set {
                this.hashInfoField = value;
                this.RaisePropertyChanged("HashInfo");
            }
        }
        
        public string MediaLabel {
            get {
                return this.mediaLabelField;
            }
            set {
                this.mediaLabelField = value;
                this.RaisePropertyChanged("MediaLabel");
            }
        }
        
        public bool TrustedDownload {
            get {
                return this.trustedDownloadField;
            }
            set {
                this.trustedDownloadField = value;
                this.RaisePropertyChanged("TrustedDownload");
            }
        }
        
        public MediaId MediaId {
            get {
                return this.mediaIdField;
            }
            set {
                this.mediaIdField = value;
                this.RaisePropertyChanged("MediaId");
            }
        }
        
        public string DownloadUrl {
            get {
                return this.downloadUrlField;
            }
            set {
                this.downloadUrlField = value;
                this.RaisePropertyChanged("DownloadUrl");
            }
        }
        
        public bool IsCloud {
            get {
                return this.isCloudField;
            }
            set {
                this.isCloudField = value;
                this.RaisePropertyChanged("IsCloud");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
