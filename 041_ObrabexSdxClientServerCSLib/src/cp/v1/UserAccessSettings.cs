namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class UserAccessSettings : object, System.ComponentModel.INotifyPropertyChanged {
        public UserAccessSettings() {
            this.groupMailboxField = false;
        }
        
        private bool allowExternalChangesField;
        
        private RecipientInfo[] proxiesField;
        
        private bool groupMailboxField;
        
        public bool AllowExternalChanges {
            get {
                return this.allowExternalChangesField;
            }
            set {
                this.allowExternalChangesField = value;
                this.RaisePropertyChanged("AllowExternalChanges");
            }
        }
        
        public RecipientInfo[] Proxies {
            get {
                return this.proxiesField;
            }
            set {
                this.proxiesField = value;
                this.RaisePropertyChanged("Proxies");
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool GroupMailbox {
            get {
                return this.groupMailboxField;
            }
            set {
                this.groupMailboxField = value;
                this.RaisePropertyChanged("GroupMailbox");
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
