/*
 * Represents a fault sub-subcode as a value object: a fixed set of known instances, plus any other
 * name passed to the public constructor. A code parsed from a reply therefore compares equal to
 * the matching static field. Equals, the == and != operators and GetHashCode all depend only on
 * the SubCode string, compared ordinally and case-sensitively, and ToString returns that string.
 */
namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// Sub-subcode of a CP SOAP fault (the name under the CPFaultCode subcode). Compares by name.
	/// </summary>
	public class CPFaultSubCode
	{
		/// <summary>
		/// Each known instance holds the same text as its field name. A fault with any other name
		/// gets its own instance through the constructor, and comparing it with these fields is by
		/// text, not by reference.
		/// </summary>
		public static readonly CPFaultSubCode GeneralFailure = new CPFaultSubCode("GeneralFailure");
		public static readonly CPFaultSubCode UnknownUsernameOrPassword = new CPFaultSubCode("UnknownUsernameOrPassword");
		public static readonly CPFaultSubCode Quarantine = new CPFaultSubCode("Quarantine");
		public static readonly CPFaultSubCode MediaCannotBeModified = new CPFaultSubCode("MediaCannotBeModified");
		public static readonly CPFaultSubCode RecipientNotAllowed = new CPFaultSubCode("RecipientNotAllowed");
		public static readonly CPFaultSubCode InappropriateMediaState = new CPFaultSubCode("InappropriateMediaState");
		public static readonly CPFaultSubCode InsufficientPrivileges = new CPFaultSubCode("InsufficientPrivileges");
		public static readonly CPFaultSubCode PolicyBlock = new CPFaultSubCode("PolicyBlock");
		public static readonly CPFaultSubCode Expired = new CPFaultSubCode("Expired");
		public static readonly CPFaultSubCode NotYetValid = new CPFaultSubCode("NotYetValid");
		public static readonly CPFaultSubCode AuthenticationRequired = new CPFaultSubCode("AuthenticationRequired");
		public static readonly CPFaultSubCode AuthorAccountProblems = new CPFaultSubCode("AuthorAccountProblems");
		public static readonly CPFaultSubCode PolicyNoteMustBeAccepted = new CPFaultSubCode("PolicyNoteMustBeAccepted");
		public static readonly CPFaultSubCode PolicyNoteInvalidAnswer = new CPFaultSubCode("PolicyNoteInvalidAnswer");
		public static readonly CPFaultSubCode IncompatibleSoftware = new CPFaultSubCode("IncompatibleSoftware");
		public static readonly CPFaultSubCode FederationNotAllowed = new CPFaultSubCode("FederationNotAllowed");
		public static readonly CPFaultSubCode FederationCertificateNotTrusted = new CPFaultSubCode("FederationCertificateNotTrusted");
		public static readonly CPFaultSubCode FederationTryAnotherTrustNetwork = new CPFaultSubCode("FederationTryAnotherTrustNetwork");
		public static readonly CPFaultSubCode OtpRequired = new CPFaultSubCode("OtpRequired");
		public static readonly CPFaultSubCode CaptchaRulesFailure = new CPFaultSubCode("CaptchaRulesFailure");
		public static readonly CPFaultSubCode MaximumTotalAccessReached = new CPFaultSubCode("MaximumTotalAccessReached");
		public static readonly CPFaultSubCode RedirectSite = new CPFaultSubCode("RedirectSite");
		public static readonly CPFaultSubCode AccountDisabled = new CPFaultSubCode("AccountDisabled");
		public static readonly CPFaultSubCode UnknownMedia = new CPFaultSubCode("UnknownMedia");

		/// <summary>
		/// subCode is not checked, so null is accepted; two instances with null names are equal and
		/// both hash to 0.
		/// </summary>
		public CPFaultSubCode(string subCode)
		{
			SubCode = subCode;
		}

		/// <summary>
		/// The private setter fixes the name after construction, which keeps the name-based hash
		/// code stable while an instance sits in a hash set or dictionary.
		/// </summary>
		public string SubCode { get; private set; }

		/// <summary>
		/// The left side is tested with ReferenceEquals rather than == so the operator does not
		/// call itself. null == null is true, and a non-null left side defers to Equals, which
		/// returns false for a null right side.
		/// </summary>
		public static bool operator ==(CPFaultSubCode a, CPFaultSubCode b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

		public static bool operator !=(CPFaultSubCode a, CPFaultSubCode b) => !(a == b);

		/// <summary>
		/// Matches any CPFaultSubCode, including a subclass, with the same name; "quarantine" does
		/// not equal Quarantine.
		/// </summary>
		public override bool Equals(object obj) => obj is CPFaultSubCode other && SubCode == other.SubCode;

		public override int GetHashCode() => SubCode == null ? 0 : SubCode.GetHashCode();

		public override string ToString() => SubCode;
	}
}
