namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="CustomBinding_IAccount", Namespace="http://sdx.obrabex.com/namespace/cp/1")]
public class CustomBinding_IAccount : Obrabex.Sdx.ClientServer.CSLib.WS.SoapHttpClientProtocolEx<CustomBinding_IAccount> {
    
    public CustomBinding_IAccount() {
        SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
        this.Url = "https://switch.local/cp/";
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/Synchronize", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public SynchronisationUpdate Synchronize(SynchronisationVersion previousVersion, string[] activePolicyIds) {
        object[] results = this.Invoke("Synchronize", new object[] {
                    previousVersion,
                    activePolicyIds});
        return ((SynchronisationUpdate)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/ChangePassword", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void ChangePassword(string oldPassword, string newPassword, SecurityQuestion[] SecurityQuestions) {
        this.Invoke("ChangePassword", new object[] {
                    oldPassword,
                    newPassword,
                    SecurityQuestions});
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetSecurityQuestions", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public SecurityQuestion[] GetSecurityQuestions() {
        object[] results = this.Invoke("GetSecurityQuestions", new object[0]);
        return ((SecurityQuestion[])(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/UpdateAccountInfo", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public AccountUpdateResult UpdateAccountInfo(UserRegistrationInfo userAccountInfo, UpdateAccountFlags fieldsToUpdate) {
        object[] results = this.Invoke("UpdateAccountInfo", new object[] {
                    userAccountInfo,
                    fieldsToUpdate});
        return ((AccountUpdateResult)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/JoinOrganization", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void JoinOrganization(string invitation) {
        this.Invoke("JoinOrganization", new object[] {
                    invitation});
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetUserAccessSettings", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public UserAccessSettings GetUserAccessSettings() {
        object[] results = this.Invoke("GetUserAccessSettings", new object[0]);
        return ((UserAccessSettings)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/SetUserAccessSettings", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void SetUserAccessSettings(UserAccessSettings settings) {
        this.Invoke("SetUserAccessSettings", new object[] {
                    settings});
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/CanBeProxyOf", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public UserAccountInfo[] CanBeProxyOf() {
        object[] results = this.Invoke("CanBeProxyOf", new object[0]);
        return ((UserAccountInfo[])(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/SaveUserSettings", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string SaveUserSettings([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] savedSettings) {
        object[] results = this.Invoke("SaveUserSettings", new object[] {
                    savedSettings});
        return ((string)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetWebReplyInfo", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public MediaReplyInfo GetWebReplyInfo() {
        object[] results = this.Invoke("GetWebReplyInfo", new object[0]);
        return ((MediaReplyInfo)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetService", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public ServiceInfo GetService(ServiceType type, ServiceParameters parameters, string via) {
        object[] results = this.Invoke("GetService", new object[] {
                    type,
                    parameters,
                    via});
        return ((ServiceInfo)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetToken", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string GetToken(TokenRequest request, string via) {
        object[] results = this.Invoke("GetToken", new object[] {
                    request,
                    via});
        return ((string)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/VerifyToken", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public TokenInfo VerifyToken(string token) {
        object[] results = this.Invoke("VerifyToken", new object[] {
                    token});
        return ((TokenInfo)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetTicket", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public byte[] GetTicket(string nonce, string serviceName, string returnUrl, string via) {
        object[] results = this.Invoke("GetTicket", new object[] {
                    nonce,
                    serviceName,
                    returnUrl,
                    via});
        return ((byte[])(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetUserDetails", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public UserBriefDetails GetUserDetails() {
        object[] results = this.Invoke("GetUserDetails", new object[0]);
        return ((UserBriefDetails)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/GetLoginUri", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string GetLoginUri(string upn, string returnUrl, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] tekey) {
        object[] results = this.Invoke("GetLoginUri", new object[] {
                    upn,
                    returnUrl,
                    tekey});
        return ((string)(results[0]));
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/Logout", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void Logout(string[] deviceIds) {
        this.Invoke("Logout", new object[] {
                    deviceIds});
    }
    
    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/ListDevices", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public DeviceInfo[] ListDevices() {
        object[] results = this.Invoke("ListDevices", new object[0]);
        return ((DeviceInfo[])(results[0]));
    }

    [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ServerInfoHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.Out)]
    [System.Web.Services.Protocols.SoapHeaderAttribute("ClientVersionHeader", Direction=System.Web.Services.Protocols.SoapHeaderDirection.In)]
    [Obrabex.Sdx.ClientServer.CSLib.WS.ContentTypePatcherExtensionAttribute()]
    [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sdx.obrabex.com/namespace/cp/1/IAccount/RequestDeletion", RequestNamespace="http://sdx.obrabex.com/namespace/cp/1", ResponseNamespace="http://sdx.obrabex.com/namespace/cp/1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public System.Nullable<System.DateTime> RequestDeletion(AccountDeletionRequest deletionRequest) {
        object[] results = this.Invoke("RequestDeletion", new object[] {
                    deletionRequest});
        return ((System.Nullable<System.DateTime>)(results[0]));
    }
}
}
