using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Supplies the parts of a message that text detection inspects.
    /// </summary>
    public interface IDEMTextDetectionMessageInfo
    {
        IEnumerable<string> GetAttachmentFilenames();

        string GetSubject();

        string GetPlainText();

        string GetHtml();
    }

    /// <summary>
    /// Implements an interface that allows visitor classes to expand templates used in a policy.
    /// </summary>
    public interface IExpandVisitor
    {
        /// <summary>
        /// Returns the expanded form of a single template value.
        /// </summary>
        string ExpandTemplate(string toExpand);
    }

    /// <summary>
    /// Interface for policies that require template variables to be expanded when used (e.g. onpremise URL for Gateways).
    /// </summary>
    public interface IExpandableTemplate
    {
        /// <summary>
        /// Implementations may change their own values in place, so expand a DeepCopy when the
        /// original template must be kept.
        /// </summary>
        void ExpandTemplate(IExpandVisitor visitor);

        void Validate();

        /// <summary>
        /// Returns object so each implementation can return its own type; callers cast the result.
        /// </summary>
        object DeepCopy();
    }
    
    /// <summary>
    /// Implements an interface that supplies username/password combinations for specified URIs, authentication schemes and security contexts.
    /// </summary>
    public interface ISdxNetworkCredentials
    {
        /// <summary>
        /// May return null when no credential is available; the result is stored without a check.
        /// </summary>
        SdxNetworkCredential GetSdxCredential(Uri uri, SdxAuthenticationType authenticationType, SdxCredentialsUsages usage);
    }

}
