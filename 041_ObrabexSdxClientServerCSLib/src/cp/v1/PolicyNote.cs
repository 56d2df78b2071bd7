namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class PolicyNote : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string idField;
        
        private string titleField;
        
        private string bodyHtmlField;
        
        private string acceptTextField;
        
        private string denyTextField;
        
        private bool isLegacyField;
        
        private bool isAcceptCacheableField;
        
        private string questionField;
        
        private string validationPatternField;
        
        private string validationHintField;
        
        private AnswerNormalizations normalizationsField;
        
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
                this.RaisePropertyChanged("Title");
            }
        }
        
        public string BodyHtml {
            get {
                return this.bodyHtmlField;
            }
            set {
                this.bodyHtmlField = value;
                this.RaisePropertyChanged("BodyHtml");
            }
        }
        
        public string AcceptText {
            get {
                return this.acceptTextField;
            }
            set {
                this.acceptTextField = value;
                this.RaisePropertyChanged("AcceptText");
            }
        }
        
        public string DenyText {
            get {
                return this.denyTextField;
            }
            set {
                this.denyTextField = value;
                this.RaisePropertyChanged("DenyText");
            }
        }
        
        public bool IsLegacy {
            get {
                return this.isLegacyField;
            }
            set {
                this.isLegacyField = value;
                this.RaisePropertyChanged("IsLegacy");
            }
        }
        
        public bool IsAcceptCacheable {
            get {
                return this.isAcceptCacheableField;
            }
            set {
                this.isAcceptCacheableField = value;
                this.RaisePropertyChanged("IsAcceptCacheable");
            }
        }
        
        public string Question {
            get {
                return this.questionField;
            }
            set {
                this.questionField = value;
                this.RaisePropertyChanged("Question");
            }
        }
        
        public string ValidationPattern {
            get {
                return this.validationPatternField;
            }
            set {
                this.validationPatternField = value;
                this.RaisePropertyChanged("ValidationPattern");
            }
        }
        
        public string ValidationHint {
            get {
                return this.validationHintField;
            }
            set {
                this.validationHintField = value;
                this.RaisePropertyChanged("ValidationHint");
            }
        }
        
        public AnswerNormalizations Normalizations {
            get {
                return this.normalizationsField;
            }
            set {
                this.normalizationsField = value;
                this.RaisePropertyChanged("Normalizations");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public static string RemoveCookieFromId(string policyId) {
            return Extensions.PolicyNoteExtensions.RemoveCookieFromId(policyId);
        }

        public static bool IsQuestionId(string policyId) {
            return Extensions.PolicyNoteExtensions.IsQuestionId(policyId);
        }

        public string IdWithoutCookie
        {
            get
            {
                return Extensions.PolicyNoteExtensions.GetIdWithoutCookie(this);
            }
        }

        public bool IsQuestion
        {
            get
            {
                return (this.Question != null);
            }
        }
    }
}
