namespace Obrabex.Sdx.ClassificationCore
{
    using System;

    /// <summary>
    /// Details about the person who issued a classification stamp.
    /// </summary>
    public interface IClassificationStampIssuer
    {
        /// <summary>
        /// The ID of the organisation to which the user belongs.
        /// </summary>
        Guid? OrgId { get; }

        /// <summary>
        /// The ID of the policy that prompted the user to apply the stamp.
        /// </summary>
        string PolicyId { get; }

        /// <summary>
        /// The ID of the user.
        /// </summary>
        string User { get; }

        /// <summary>
        /// The user agent used
        /// </summary>
        string UserAgent { get; }
    }
}
