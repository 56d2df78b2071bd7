namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Represents the issuer of a stamp
    /// </summary>
    [System.Serializable]
    public class ClassificationStampIssuer : IClassificationStampIssuer
    {
        /// <summary>
        /// String representing user UPN or gmail email address.
        /// This is if the user is known, Exchange for example is linked only to an Azure AD id that identifies only the
        /// organisation.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// The OrgID of the tenant or subscription.
        /// This is optional but if not set implies the issuer is not a verifiable
        /// outlook user or Gmail user
        /// </summary>
        public System.Guid? OrgId { get; set; }

        /// <summary>
        /// The id of the policy that enabled the classify function to work
        /// This is optional
        /// </summary>
        public string PolicyId { get; set; }

        /// <summary>
        /// The useragent of the original issuer
        /// Represents the adapter id required in AdapterPoliciesPerOrg
        /// This is optional
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Full name of method
        /// </summary>
        /// <returns>full name</returns>
        public override string ToString()
        {
            // A null User gives "Issuer()". In the stamp encoding each of these values is written
            // only when non-null (OrgId only when it has a value), so null and absent decode
            // alike.
            return "Issuer(" + User + ")";
        }
    }
}
