/*
 * Builds a typed access-denied error from a SOAP fault and its parsed CPFaultDetails. The
 * constructor copies the creator info and restrictions into this library's own types and keeps the
 * recipient info and policy note array as given. It then reduces the fault's sub-code to a single
 * AccessDenialReason. The serialization constructor and GetObjectData carry the same five values
 * under fixed keys, alongside the base class's own data.
 */
using System;
using System.Runtime.Serialization;

using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	/// <summary>
	/// AccessDeniedException
	/// Exception raised when access to a CreativePart is denied.
	/// </summary>
	[Serializable]
	public class AccessDeniedException : ConnectionPointException
	{
		/// <summary>
		/// Each field is set once in a constructor and exposed read-only through the properties
		/// below.
		/// </summary>
		private readonly AccessDenialReason _reason;
		private readonly CreatorInfo _creator;
		private readonly String[] _required;
		private readonly Restriction[] _restrictions;
		private readonly AsRecipientInfo _recipientInfo;

		/// <summary>
		/// Reason why access was denied
		/// </summary>
		public AccessDenialReason Reason { get { return _reason; } }

		/// <summary>
		/// Information about the creator of the CreativePart.
		/// </summary>
		public CreatorInfo CreatorInfo { get { return _creator; } }

		public String[] RequiredPolicyNotes { get { return _required; } }
		public Restriction[] RestrictionList { get { return _restrictions; } }
		public AsRecipientInfo AsRecipientInfo { get { return _recipientInfo; } }

		public AccessDeniedException(System.Web.Services.Protocols.SoapException original, CPFaultDetails details)
			: base(original, details)
		{
			// details is used without a null check, so it must not be null; a missing CreatorInfo
			// leaves CreatorInfo null.
			if (details.CreatorInfo != null)
			{
				// Each field is copied into a new CreatorInfo, so the exception keeps this
				// library's type rather than the wire type.
				_creator = new CreatorInfo
				{
					DisplayName = details.CreatorInfo.DisplayName,
					EmailAddress = details.CreatorInfo.EmailAddress,
					OrganizationCode = details.CreatorInfo.OrganizationCode,
					OrganizationName = details.CreatorInfo.OrganizationName,
					OrganizationNameVerified = details.CreatorInfo.OrganizationNameVerified,
					UserPrincipalName = details.CreatorInfo.UserPrincipalName
				};
			}

			if (details.AsRecipientInfo != null)
			{
				// Kept as the same object, unlike the creator info and restrictions, which are
				// copied.
				_recipientInfo = details.AsRecipientInfo;
			}

			// The array is kept by reference and may be null.
			_required = details.RequiredPolicyNotes;
			if (details.RestrictionList != null)
			{
				// Builds one Restriction per RestrictionCommon, with the same length and order. A
				// null list leaves RestrictionList null, while an empty list gives an empty array.
				_restrictions = new Restriction[details.RestrictionList.Length];
				for (int i = 0; i < _restrictions.Length; i++)
				{
					_restrictions[i] = new Restriction
					{
						Id = details.RestrictionList[i].Id,
						Value = details.RestrictionList[i].Value,
						IsOptional = details.RestrictionList[i].IsOptional
					};
				}
			}

			// Sub-codes are tested in this order and the first match wins. If none match, Reason
			// stays Unspecified. The three federation sub-codes all map to FederationProblems.
			_reason = AccessDenialReason.Unspecified;

			if (IsSubCode(CPFaultSubCode.MediaCannotBeModified))
				_reason = AccessDenialReason.MediaCannotBeModified;
			else if (IsSubCode(CPFaultSubCode.RecipientNotAllowed))
				_reason = AccessDenialReason.RecipientNotAllowed;
			else if (IsSubCode(CPFaultSubCode.InappropriateMediaState))
				_reason = AccessDenialReason.InappropriateMediaState;
			else if (IsSubCode(CPFaultSubCode.InsufficientPrivileges))
				_reason = AccessDenialReason.InsufficientPrivileges;
			else if (IsSubCode(CPFaultSubCode.PolicyBlock))
				_reason = AccessDenialReason.PolicyBlock;
			else if (IsSubCode(CPFaultSubCode.Expired))
				_reason = AccessDenialReason.Expired;
			else if (IsSubCode(CPFaultSubCode.NotYetValid))
				_reason = AccessDenialReason.NotYetValid;
			else if (IsSubCode(CPFaultSubCode.AuthenticationRequired))
				_reason = AccessDenialReason.AuthenticationRequired;
			else if (IsSubCode(CPFaultSubCode.AuthorAccountProblems))
				_reason = AccessDenialReason.AuthorAccountProblems;
			else if (IsSubCode(CPFaultSubCode.PolicyNoteMustBeAccepted))
				_reason = AccessDenialReason.PolicyNoteMustBeAccepted;
			else if (IsSubCode(CPFaultSubCode.PolicyNoteInvalidAnswer))
				_reason = AccessDenialReason.PolicyNoteInvalidAnswer;
			else if (IsSubCode(CPFaultSubCode.IncompatibleSoftware))
				_reason = AccessDenialReason.IncompatibleSoftware;
			else if (IsSubCode(CPFaultSubCode.FederationNotAllowed) || IsSubCode(CPFaultSubCode.FederationCertificateNotTrusted) || IsSubCode(CPFaultSubCode.FederationTryAnotherTrustNetwork))
				_reason = AccessDenialReason.FederationProblems;
			else if (IsSubCode(CPFaultSubCode.OtpRequired))
				_reason = AccessDenialReason.OtpRequired;
			else if (IsSubCode(CPFaultSubCode.CaptchaRulesFailure))
				_reason = AccessDenialReason.CaptchaRulesFailure;
			else if (IsSubCode(CPFaultSubCode.MaximumTotalAccessReached))
				_reason = AccessDenialReason.MaximumTotalAccessReached;
		}

		protected AccessDeniedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These three reads sit outside the try, so a stream lacking Reason, Creator or
			// Required fails deserialization.
			_reason = (AccessDenialReason)info.GetValue("Reason", typeof(AccessDenialReason));
			_creator = (CreatorInfo)info.GetValue("Creator", typeof(CreatorInfo));
			_required = (String[])info.GetValue("Required", typeof(String[]));
			// RecipientInfo is read first, so if it is missing the Restrictions read is skipped
			// too and both stay null, even when Restrictions is present in the stream.
			try
			{
				_recipientInfo = (AsRecipientInfo)info.GetValue("RecipientInfo", typeof(AsRecipientInfo));
				_restrictions = (Restriction[])info.GetValue("Restrictions", typeof(Restriction[]));
			}
			catch (SerializationException)
			{ } //Serialization exceptions happen when the object is deserialized with a missing value.
			
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Keys must match those read by the serialization constructor; all five are written
			// even when their values are null.
			info.AddValue("Reason", _reason);
			info.AddValue("Creator", _creator);
			info.AddValue("Required", _required);
			info.AddValue("Restrictions", _restrictions);
			info.AddValue("RecipientInfo", _recipientInfo);
			base.GetObjectData(info, context);
		}
	}
}
