using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CSLib.WS;

namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum BillingLevel {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Trial,
        
        /// <remarks/>
        PayAsYouGo,
        
        /// <remarks/>
        Subscription,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Flags()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum AdditionalInformationRequired {
        
        /// <remarks/>
        None = 1,
        
        /// <remarks/>
        Captcha = 2,
        
        /// <remarks/>
        InvitationCode = 4,
        
        /// <remarks/>
        InvitationCodeRequired = 8,
        
        /// <remarks/>
        AccountExistenceNotChecked = 16,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum AccountUpdateResult {
        
        /// <remarks/>
        Success = 0,
        
        /// <remarks/>
        ActivationRequired = 1,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Flags()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum AccessRequestType {
        
        /// <remarks/>
        Key = 1,
        
        /// <remarks/>
        Print = 2,
        
        /// <remarks/>
        Extract = 4,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Flags()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum ActivationRequirements {
        
        /// <remarks/>
        None = 1,
        
        /// <remarks/>
        NewPassword = 2,
        
        /// <remarks/>
        Answers = 4,
        
        /// <remarks/>
        NewSecurityQuestions = 8,
        
        /// <remarks/>
        OrganizationInfo = 16,
        
        /// <remarks/>
        TermsAndConditions = 32,
        
        /// <remarks/>
        CurrentPassword = 64,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public enum ActivationType {
        
        /// <remarks/>
        Unknown,
        
        /// <remarks/>
        NewAccountActivation,
        
        /// <remarks/>
        PasswordReset,
        
        /// <remarks/>
        PreCreatedAccountActivation,
        
        /// <remarks/>
        PersonalizedInvitation,
        
        /// <remarks/>
        WebReaderInvitation,
        
        /// <remarks/>
        Invalid,
    }
}
