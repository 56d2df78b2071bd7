namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Obrabex.Sdx.ClientServer.CSLib.WS;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_IPartner", Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class CustomBinding_IPartner : SoapHttpClientProtocolEx<CustomBinding_IPartner> {

        public CustomBinding_IPartner() {
			SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = "https://switch.local/cp/";
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IPartner/SubordinateAccountSearch", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SubordinateAccountSearchResult SubordinateAccountSearch([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] filter, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> top, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<int> skip) {
            object[] results = this.Invoke("SubordinateAccountSearch", new object[] {
                        filter,
                        top,
                        skip});
            return ((SubordinateAccountSearchResult)(results[0]));
        }
    }
}
