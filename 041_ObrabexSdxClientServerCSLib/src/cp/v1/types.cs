namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class MediaId : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.Guid mediaGuidField;
        
        private System.Nullable<System.Guid> organizationIdField;
        
        private string serverNameField;
        
        public System.Guid MediaGuid {
            get {
                return this.mediaGuidField;
            }
            set {
                this.mediaGuidField = value;
                this.RaisePropertyChanged("MediaGuid");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.Guid> OrganizationId {
            get {
                return this.organizationIdField;
            }
            set {
                this.organizationIdField = value;
                this.RaisePropertyChanged("OrganizationId");
            }
        }
		
        public string ServerName {
            get {
                return this.serverNameField;
            }
            set {
                this.serverNameField = value;
                this.RaisePropertyChanged("ServerName");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class ContactDetails : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string displayNameField;
        
        private string emailAddressField;
        
        private string telephoneNumberField;
        
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
                this.RaisePropertyChanged("DisplayName");
            }
        }
        
        public string EmailAddress {
            get {
                return this.emailAddressField;
            }
            set {
                this.emailAddressField = value;
                this.RaisePropertyChanged("EmailAddress");
            }
        }
        
        public string TelephoneNumber {
            get {
                return this.telephoneNumberField;
            }
            set {
                this.telephoneNumberField = value;
                this.RaisePropertyChanged("TelephoneNumber");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class SubordinateAccountInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private System.Guid organizationIdField;
        
        private string nameField;
        
        private string distinguishedNameField;
        
        private string organizationCodeField;
        
        private System.DateTime createdAtUtcField;
        
        private bool isVerifiedField;
        
        private ContactDetails supportContactField;
        
        private ContactDetails billingContactField;
        
        private string countryCodeField;
        
        private string featuresField;
        
        private System.Nullable<System.Guid> customerIdField;
        
        private string internalTechnicalAccountManagerField;

        private string internalAccountManagerField;

        private bool isSsoEnabledField;

        private string[] wildcardsField;
        
        public System.Guid OrganizationId {
            get {
                return this.organizationIdField;
            }
            set {
                this.organizationIdField = value;
                this.RaisePropertyChanged("OrganizationId");
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        public string DistinguishedName {
            get {
                return this.distinguishedNameField;
            }
            set {
                this.distinguishedNameField = value;
                this.RaisePropertyChanged("DistinguishedName");
            }
        }
        
        public string OrganizationCode {
            get {
                return this.organizationCodeField;
            }
            set {
                this.organizationCodeField = value;
                this.RaisePropertyChanged("OrganizationCode");
            }
        }
        
        public System.DateTime CreatedAtUtc {
            get {
                return this.createdAtUtcField;
            }
            set {
                this.createdAtUtcField = value;
                this.RaisePropertyChanged("CreatedAtUtc");
            }
        }
        
        public bool IsVerified {
            get {
                return this.isVerifiedField;
            }
            set {
                this.isVerifiedField = value;
                this.RaisePropertyChanged("IsVerified");
            }
        }
        
        public ContactDetails SupportContact {
            get {
                return this.supportContactField;
            }
            set {
                this.supportContactField = value;
                this.RaisePropertyChanged("SupportContact");
            }
        }
        
        public ContactDetails BillingContact {
            get {
                return this.billingContactField;
            }
            set {
                this.billingContactField = value;
                this.RaisePropertyChanged("BillingContact");
            }
        }
        
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                this.countryCodeField = value;
                this.RaisePropertyChanged("CountryCode");
            }
        }
        
        public string Features {
            get {
                return this.featuresField;
            }
            set {
                this.featuresField = value;
                this.RaisePropertyChanged("Features");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.Guid> CustomerId {
            get {
                return this.customerIdField;
            }
            set {
                this.customerIdField = value;
                this.RaisePropertyChanged("CustomerId");
            }
        }
        
        public string InternalTechnicalAccountManager {
            get {
                return this.internalTechnicalAccountManagerField;
            }
            set {
                this.internalTechnicalAccountManagerField = value;
                this.RaisePropertyChanged("InternalTechnicalAccountManager");
            }
        }
        
        public string InternalAccountManager {
            get {
                return this.internalAccountManagerField;
            }
            set {
                this.internalAccountManagerField = value;
                this.RaisePropertyChanged("InternalAccountManager");
            }
        }
        
        public bool IsSsoEnabled {
            get {
                return this.isSsoEnabledField;
            }
            set {
                this.isSsoEnabledField = value;
                this.RaisePropertyChanged("IsSsoEnabled");
            }
        }
        
        public string[] Wildcards {
            get {
                return this.wildcardsField;
            }
            set {
                this.wildcardsField = value;
                this.RaisePropertyChanged("Wildcards");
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
