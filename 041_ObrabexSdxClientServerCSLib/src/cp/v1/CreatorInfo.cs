namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class CreatorInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string userPrincipalNameField;
        
        private string emailAddressField;
        
        private string displayNameField;
        
        private string organizationNameField;
        
        private bool organizationNameVerifiedField;
        
        private string organizationCodeField;
        
        private string telephoneNumberField;
        
        public string UserPrincipalName {
            get {
                return this.userPrincipalNameField;
            }
            set {
                this.userPrincipalNameField = value;
                this.RaisePropertyChanged("UserPrincipalName");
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

        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
                this.RaisePropertyChanged("DisplayName");
            }
        }
        
        public string OrganizationName {
            get {
                return this.organizationNameField;
            }
            set {
                this.organizationNameField = value;
                this.RaisePropertyChanged("OrganizationName");
            }
        }
        
        public bool OrganizationNameVerified {
            get {
                return this.organizationNameVerifiedField;
            }
            set {
                this.organizationNameVerifiedField = value;
                this.RaisePropertyChanged("OrganizationNameVerified");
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

        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.DisplayName))
                return string.Format("({0})", this.UserPrincipalName);
            else
                return string.Format("'{0}' ({1})", this.DisplayName.Replace("'", "\""), this.UserPrincipalName);
        }
    }
}
