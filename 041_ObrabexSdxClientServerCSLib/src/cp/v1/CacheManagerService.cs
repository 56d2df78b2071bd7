#pragma warning disable 1591

namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_IMedia", Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public class CustomBinding_IMedia : Obrabex.Sdx.ClientServer.CSLib.WS.SoapHttpClientProtocolEx<CustomBinding_IMedia> {
        
        public CustomBinding_IMedia() {
            SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = "https://switch.local/cp/";
        }        
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/Register", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaInfo Register(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMType type, MediaFlags flags, MediaId mid, MediaProperties mediaProperties, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] key, MediaContents contents) {
            object[] results = this.Invoke("Register", new object[] {
                        type,
                        flags,
                        mid,
                        mediaProperties,
                        key,
                        contents});
            return ((MediaInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/RegisterKeyId", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaInfo RegisterKeyId(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMType type, MediaFlags flags, MediaId mid, MediaProperties mediaProperties, string keyId, MediaContents contents) {
            object[] results = this.Invoke("RegisterKeyId", new object[] {
                        type,
                        flags,
                        mid,
                        mediaProperties,
                        keyId,
                        contents});
            return ((MediaInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/Update", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaInfo Update(MediaId mid, MediaProperties mediaProperties, System.Guid[] authRequestsToDelete) {
            object[] results = this.Invoke("Update", new object[] {
                        mid,
                        mediaProperties,
                        authRequestsToDelete});
            return ((MediaInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/SetStatus", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaInfo SetStatus(MediaId mid, MediaStatus status) {
            object[] results = this.Invoke("SetStatus", new object[] {
                        mid,
                        status});
            return ((MediaInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/Search", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaSearchResult Search([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] filter, MediaInfoComponents contentTypes, MediaSearchFlags flags) {
            object[] results = this.Invoke("Search", new object[] {
                        filter,
                        contentTypes,
                        flags});
            return ((MediaSearchResult)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/SearchMediaHistory", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaSearchHistoryResult SearchMediaHistory(MediaId mid, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] filter, MediaSearchFlags flags) {
            object[] results = this.Invoke("SearchMediaHistory", new object[] {
                        mid,
                        filter,
                        flags});
            return ((MediaSearchHistoryResult)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/Delete", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Delete(MediaId mid) {
            this.Invoke("Delete", new object[] {
                        mid});
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/ConfirmUploadLocation", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement ConfirmUploadLocation(Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.DEMType type, MediaId mid, string contentType, MediaProperties mediaProperties, MediaContents contents) {
            object[] results = this.Invoke("ConfirmUploadLocation", new object[] {
                        type,
                        mid,
                        contentType,
                        mediaProperties,
                        contents});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/MultiPartGetUpload", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebRequestInfo MultiPartGetUpload(string multipartUri, string contentType, int partNo, UploadPart partInfo) {
            object[] results = this.Invoke("MultiPartGetUpload", new object[] {
                        multipartUri,
                        contentType,
                        partNo,
                        partInfo});
            return ((WebRequestInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/MultiPartComplete", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WebRequestInfo MultiPartComplete(string multipartUri, UploadPart[] parts) {
            object[] results = this.Invoke("MultiPartComplete", new object[] {
                        multipartUri,
                        parts});
            return ((WebRequestInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/MultiPartAbort", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void MultiPartAbort(string multipartUri) {
            this.Invoke("MultiPartAbort", new object[] {
                        multipartUri});
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMedia/GetEncryptionKeys", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaEncryptedKeys GetEncryptionKeys() {
            object[] results = this.Invoke("GetEncryptionKeys", new object[0]);
            return ((MediaEncryptedKeys)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_IMediaAccess", Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public class CustomBinding_IMediaAccess : Obrabex.Sdx.ClientServer.CSLib.WS.SoapHttpClientProtocolEx<CustomBinding_IMediaAccess> {
        
        public CustomBinding_IMediaAccess() {
            SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = "https://switch.local/cp/";
        }        
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/AccessMedia", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaAccessInfo AccessMedia(MediaId mediaId) {
            object[] results = this.Invoke("AccessMedia", new object[] {
                        mediaId});
            return ((MediaAccessInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/AccessMediaEx", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MediaAccessInfo AccessMediaEx(MediaAccessRequest par) {
            object[] results = this.Invoke("AccessMediaEx", new object[] {
                        par});
            return ((MediaAccessInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/SendAccessRequest", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Guid SendAccessRequest(MediaId mediaId, string message, bool notifyOnProcessing) {
            object[] results = this.Invoke("SendAccessRequest", new object[] {
                        mediaId,
                        message,
                        notifyOnProcessing});
            return ((System.Guid)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/GetPolicyNotes", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PolicyNote[] GetPolicyNotes(MediaId mediaId, string[] noteIds) {
            object[] results = this.Invoke("GetPolicyNotes", new object[] {
                        mediaId,
                        noteIds});
            return ((PolicyNote[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/GetDownloadLocation", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DownloadLocationInfo GetDownloadLocation(MediaAccessRequest par) {
            object[] results = this.Invoke("GetDownloadLocation", new object[] {
                        par});
            return ((DownloadLocationInfo)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/IsKnownMedia", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsKnownMedia(IsKnownMediaRequest par) {
            object[] results = this.Invoke("IsKnownMedia", new object[] {
                        par});
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/SendWebReaderLink", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendWebReaderLink(MediaId mid, UserRegistrationInfo regInfo) {
            this.Invoke("SendWebReaderLink", new object[] {
                        mid,
                        regInfo});
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
        [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IMediaAccess/SendAccessRequestEx", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Guid SendAccessRequestEx(NewAccessRequest newAccessRequest) {
            object[] results = this.Invoke("SendAccessRequestEx", new object[] {
                        newAccessRequest});
            return ((System.Guid)(results[0]));
        }
    }
}
