#pragma warning disable 1591

namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class EnvelopeInfo : object, System.ComponentModel.INotifyPropertyChanged {
        
        private EnvelopeStatus statusField;
        
        private string statusMessageField;
        
        private System.DateTime timestampUtcField;
        
        private System.Nullable<System.DateTime> statusUpdateUtcField;
        
        private System.Nullable<System.DateTime> retryAfterUtcField;

        private byte[] envelopeKeyField;

        /// <remarks/>
        public EnvelopeStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("Status");
            }
        }
        
        /// <remarks/>
        public string StatusMessage {
            get {
                return this.statusMessageField;
            }
            set {
                this.statusMessageField = value;
                this.RaisePropertyChanged("StatusMessage");
            }
        }
        
        /// <remarks/>
        public System.DateTime TimestampUtc {
            get {
                return this.timestampUtcField;
            }
            set {
                this.timestampUtcField = value;
                this.RaisePropertyChanged("TimestampUtc");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> StatusUpdateUtc {
            get {
                return this.statusUpdateUtcField;
            }
            set {
                this.statusUpdateUtcField = value;
                this.RaisePropertyChanged("StatusUpdateUtc");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> RetryAfterUtc {
            get {
                return this.retryAfterUtcField;
            }
            set {
                this.retryAfterUtcField = value;
                this.RaisePropertyChanged("RetryAfterUtc");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] EnvelopeKey {
            get {
                return this.envelopeKeyField;
            }
            set {
                this.envelopeKeyField = value;
                this.RaisePropertyChanged("EnvelopeKey");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class EnvelopeExtraInformation : object, System.ComponentModel.INotifyPropertyChanged {
        private RecipientInfo fromField;
        private RecipientInfo[] toField;
        private RecipientInfo[] ccField;
        private string subjectField;
        private string mimeHeadersField;

        /// <remarks/>
        public RecipientInfo From {
            get {
                return this.fromField;
            }
            set {
                this.fromField = value;
                this.RaisePropertyChanged("From");
            }
        }

        /// <remarks/>
        public RecipientInfo[] To {
            get {
                return this.toField;
            }
            set {
                this.toField = value;
                this.RaisePropertyChanged("To");
            }
        }

        /// <remarks/>
        public RecipientInfo[] Cc {
            get {
                return this.ccField;
            }
            set {
                this.ccField = value;
                this.RaisePropertyChanged("Cc");
            }
        }

        /// <remarks/>
        public string Subject {
            get {
                return this.subjectField;
            }
            set {
                this.subjectField = value;
                this.RaisePropertyChanged("Subject");
            }
        }

        /// <remarks/>
        public string MimeHeaders {
            get {
                return this.mimeHeadersField;
            }
            set {
                this.mimeHeadersField = value;
                this.RaisePropertyChanged("MimeHeaders");
            }
        }

        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.7.3081.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public enum EnvelopeStatus {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        Success,
        
        /// <remarks/>
        ScanPending,
        
        /// <remarks/>
        UnknownEnvelope,
        
        /// <remarks/>
        ScanFailed,
        
        /// <remarks/>
        Quarantined,

        // Names the envelope polling loop uses: still scanning, and ready to open.
        [System.Xml.Serialization.XmlIgnoreAttribute()] Preparing = ScanPending,
        [System.Xml.Serialization.XmlIgnoreAttribute()] Ready = Success,
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.7.3081.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_IGateway", Namespace = "http://sdx.obrabex.com/namespace/cp/1")]
    public class CustomBinding_IGateway : Obrabex.Sdx.ClientServer.CSLib.WS.SoapHttpClientProtocolEx<CustomBinding_IGateway> {
        
        /// <remarks/>
        public CustomBinding_IGateway() {
            
            this.SoapVersion = SoapProtocolVersion.Soap12;
            this.Url = "https://switch.local/cp/";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtension]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IGateway/GetEnvelopeInfo", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EnvelopeInfo GetEnvelopeInfo([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] envelopeData, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] containerKey) {
            object[] results = this.Invoke("GetEnvelopeInfo", new object[] {
                        envelopeData,
                        containerKey});
            return ((EnvelopeInfo)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtension]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IGateway/GetMaxUploadSize", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public long GetMaxUploadSize() {
            object[] results = this.Invoke("GetMaxUploadSize", new object[0]);
            return ((long)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtension]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IGateway/UploadEnvelope", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UploadEnvelope([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] data, long offset, bool final, EnvelopeExtraInformation extra) {
            this.Invoke("UploadEnvelope", new object[] {
                        data,
                        offset,
                        final,
                        extra});
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtension]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IGateway/Upload", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Upload([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] envelopeData, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] data, long offset, bool final, EnvelopeExtraInformation extra) {
            this.Invoke("Upload", new object[] {
                        envelopeData,
                        data,
                        offset,
                        final,
                        extra});
        }
    }
}
