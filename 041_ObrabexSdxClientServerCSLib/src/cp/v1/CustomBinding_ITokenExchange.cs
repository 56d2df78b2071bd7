/*
 * Client proxy for the cp/1 GetToken operation. The only authentication on the call comes from the
 * SecurityHeader member, which the header attribute sends in and reads back. GetToken declares
 * that header, so ValidateClass accepts this type. ServerInfoHeader is only received, and
 * ClientVersionHeader is only sent, which is the default direction.
 */
namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    using System.Web.Services.Protocols;
    using Obrabex.Sdx.ClientServer.CSLib.WS;

    /// <summary>IAccount.GetToken sent with a SAML assertion in the security header instead of a password.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_ITokenExchange", Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class CustomBinding_ITokenExchange : SoapHttpClientProtocolEx<CustomBinding_ITokenExchange> {

        public CustomBinding_ITokenExchange() {
            // Requests use the SOAP 1.2 envelope and content type.
            SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            // This is the default endpoint; callers set Url to the real server before calling.
            this.Url = "https://switch.local/cp/";
        }

        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetToken", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetToken(TokenRequest request, string via) {
            // Invoke matches the string to this method's attributes, sends request and via as the
            // wrapped parameters, and returns the reply with the return value at index 0.
            object[] results = this.Invoke("GetToken", new object[] { request, via });
            return ((string)(results[0]));
        }
    }
}
