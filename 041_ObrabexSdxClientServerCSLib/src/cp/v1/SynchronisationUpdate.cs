namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class SynchronisationUpdate : object, System.ComponentModel.INotifyPropertyChanged {
        
        private SynchronisationVersion versionField;
        
        private System.DateTime timeStampUtcField;
        
        private System.DateTime refreshAfterUtcField;
        
        private int retryPeriodSecField;
        
        private BillingInfo billingInfoField;
        
        private byte[] userSettingsField;
        
        private byte[] eeField;
        
        private UserAccountInfo accountInformationField;
        
        private EncodedPolicy[] newPoliciesField;
        
        private string[] removePolicyIdsField;
        
        private System.Nullable<System.DateTime> previousSyncAtUtcField;
        
        private int failedLoginsCountField;
        
        private System.Nullable<System.DateTime> lastFailedLoginAtUtcField;
        
        private bool mustChangePasswordField;
        
        public SynchronisationVersion Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
            }
        }
        
        public System.DateTime TimeStampUtc {
            get {
                return this.timeStampUtcField;
            }
            set {
                this.timeStampUtcField = value;
                this.RaisePropertyChanged("TimeStampUtc");
            }
        }
        
        public System.DateTime RefreshAfterUtc {
            get {
                return this.refreshAfterUtcField;
            }
            set {
                this.refreshAfterUtcField = value;
                this.RaisePropertyChanged("RefreshAfterUtc");
            }
        }
        
        public int RetryPeriodSec {
            get {
                return this.retryPeriodSecField;
            }
            set {
                this.retryPeriodSecField = value;
                this.RaisePropertyChanged("RetryPeriodSec");
            }
        }
        
        public BillingInfo BillingInfo {
            get {
                return this.billingInfoField;
            }
            set {
                this.billingInfoField = value;
                this.RaisePropertyChanged("BillingInfo");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] UserSettings {
            get {
                return this.userSettingsField;
            }
            set {
                this.userSettingsField = value;
                this.RaisePropertyChanged("UserSettings");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] EE {
            get {
                return this.eeField;
            }
            set {
                this.eeField = value;
                this.RaisePropertyChanged("EE");
            }
        }
        
        public UserAccountInfo AccountInformation {
            get {
                return this.accountInformationField;
            }
            set {
                this.accountInformationField = value;
                this.RaisePropertyChanged("AccountInformation");
            }
        }
        
        public EncodedPolicy[] NewPolicies {
            get {
                return this.newPoliciesField;
            }
            set {
                this.newPoliciesField = value;
                this.RaisePropertyChanged("NewPolicies");
            }
        }
        
        public string[] RemovePolicyIds {
            get {
                return this.removePolicyIdsField;
            }
            set {
                this.removePolicyIdsField = value;
                this.RaisePropertyChanged("RemovePolicyIds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> PreviousSyncAtUtc {
            get {
                return this.previousSyncAtUtcField;
            }
            set {
                this.previousSyncAtUtcField = value;
                this.RaisePropertyChanged("PreviousSyncAtUtc");
            }
        }
        
        public int FailedLoginsCount {
            get {
                return this.failedLoginsCountField;
            }
            set {
                this.failedLoginsCountField = value;
                this.RaisePropertyChanged("FailedLoginsCount");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> LastFailedLoginAtUtc {
            get {
                return this.lastFailedLoginAtUtcField;
            }
            set {
                this.lastFailedLoginAtUtcField = value;
                this.RaisePropertyChanged("LastFailedLoginAtUtc");
            }
        }

        public bool MustChangePassword {
            get {
                return this.mustChangePasswordField;
            }
            set {
                this.mustChangePasswordField = value;
                this.RaisePropertyChanged("MustChangePassword");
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
