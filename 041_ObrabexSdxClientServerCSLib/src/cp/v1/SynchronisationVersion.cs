namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class SynchronisationVersion : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string accountVersionField;
        
        private string eEVersionField;
        
        private string settingsVersionField;
        
        private string policiesVersionField;
        
        private string[] optionsField;
        
        public string AccountVersion {
            get {
                return this.accountVersionField;
            }
            set {
                this.accountVersionField = value;
                this.RaisePropertyChanged("AccountVersion");
            }
        }
        
        public string EEVersion {
            get {
                return this.eEVersionField;
            }
            set {
                this.eEVersionField = value;
                this.RaisePropertyChanged("EEVersion");
            }
        }
        
        public string SettingsVersion {
            get {
                return this.settingsVersionField;
            }
            set {
                this.settingsVersionField = value;
                this.RaisePropertyChanged("SettingsVersion");
            }
        }
        
        public string PoliciesVersion {
            get {
                return this.policiesVersionField;
            }
            set {
                this.policiesVersionField = value;
                this.RaisePropertyChanged("PoliciesVersion");
            }
        }
        
        public string[] Options {
            get {
                return this.optionsField;
            }
            set {
                this.optionsField = value;
                this.RaisePropertyChanged("Options");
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
