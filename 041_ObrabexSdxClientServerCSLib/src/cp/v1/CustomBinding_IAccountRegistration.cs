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
    [System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_IAccountRegistration", Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class CustomBinding_IAccountRegistration : SoapHttpClientProtocolEx<CustomBinding_IAccountRegistration> {

        public CustomBinding_IAccountRegistration() {
			SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            this.Url = "https://switch.local/cp/";
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GetSiteInformation" +
            "", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SiteInformation GetSiteInformation() {
            object[] results = this.Invoke("GetSiteInformation", new object[0]);
            return ((SiteInformation)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GetPasswordPolicy" +
            "", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PasswordPolicyInfo GetPasswordPolicy([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.Guid> organizationId) {
            object[] results = this.Invoke("GetPasswordPolicy", new object[] {
                        organizationId});
            return ((PasswordPolicyInfo)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GetInvitationDetails" +
            "", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public InvitationDetails GetInvitationDetails(string invitation) {
            object[] results = this.Invoke("GetInvitationDetails", new object[] {
                        invitation});
            return ((InvitationDetails)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GetAdditionalInfoRequir" +
            "ements", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AdditionalInformationRequired GetAdditionalInfoRequirements(string upn, string countryCode) {
            object[] results = this.Invoke("GetAdditionalInfoRequirements", new object[] {
                        upn,
                        countryCode});
            return ((AdditionalInformationRequired)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/CreateAccount", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AccountUpdateResult CreateAccount(UserRegistrationInfo userAccountInfo, SecurityQuestion[] securityQuestions, string password, string invitation, CaptchaInput captchaInput, bool termsAccepted) {
            object[] results = this.Invoke("CreateAccount", new object[] {
                        userAccountInfo,
                        securityQuestions,
                        password,
                        invitation,
                        captchaInput,
                        termsAccepted});
            return ((AccountUpdateResult)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GenerateCaptcha" +
            "", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CaptchaInfo GenerateCaptcha(string upn, int width, int height, bool bmpFormat) {
            object[] results = this.Invoke("GenerateCaptcha", new object[] {
                        upn,
                        width,
                        height,
                        bmpFormat});
            return ((CaptchaInfo)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GetCaptchaImage" +
            "", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] GetCaptchaImage(string cookie, CaptchaImageFormat format) {
            object[] results = this.Invoke("GetCaptchaImage", new object[] {
                        cookie,
                        format});
            return ((byte[])(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/ResetPassword", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AccountUpdateResult ResetPassword(string upn, CaptchaInput captchaInfo) {
            object[] results = this.Invoke("ResetPassword", new object[] {
                        upn,
                        captchaInfo});
            return ((AccountUpdateResult)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/Activate", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Activate(string activationCode, ActivationParameters optParams) {
            this.Invoke("Activate", new object[] {
                        activationCode,
                        optParams});
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/GetActivationInfo", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ActivationInfo GetActivationInfo(string activationCode) {
            object[] results = this.Invoke("GetActivationInfo", new object[] {
                        activationCode});
            return ((ActivationInfo)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/VerifySecurityQuestio" +
            "ns", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SecurityQuestionsVerificationResult VerifySecurityQuestions(string activationCode, SecurityQuestion[] securityQuestions) {
            object[] results = this.Invoke("VerifySecurityQuestions", new object[] {
                        activationCode,
                        securityQuestions});
            return ((SecurityQuestionsVerificationResult)(results[0]));
        }
		
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader")]
        [ContentTypePatcherExtensionAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccountRegistration/ExecuteOption", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ExecuteOption(string activationCode, string resolutionCode) {
            object[] results = this.Invoke("ExecuteOption", new object[] {
                        activationCode,
                        resolutionCode});
            return ((string)(results[0]));
        }
    }
}
