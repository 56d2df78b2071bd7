using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Libraries.Packages.HtmlSanitizer;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Mail;

namespace Obrabex.Libraries.Packages.Internal;

/// <summary>
/// Set of extension methods.
/// </summary>
public static class Utilities
{
	/// <summary>
	/// Convert policyNote into a user friendly local policyNote with plain text description.
	/// </summary>
	/// <param name="policyNote">PolicyNote object to be converted.</param>
	public static SdxPolicyNote ConvertToSdxPolicyNote(this PolicyNote policyNote)
	{
		var result = new SdxPolicyNote
		{
			AcceptText = policyNote.AcceptText,
			DenyText = policyNote.DenyText,
			Question = policyNote.Question,
			IsQuestion = policyNote.IsQuestion,
			IdWithoutCookie = policyNote.IdWithoutCookie,
			ValidationPattern = policyNote.ValidationPattern,
			ValidationHint = policyNote.ValidationHint,
			Title = policyNote.Title,
			Normalizations = policyNote.Normalizations,
			Id = policyNote.Id
		};
		// Line endings are normalised to CRLF by first stripping CR, so "a\r\nb" and "a\nb" both
		// become "a\r\nb".
		string htmlBody = policyNote.BodyHtml
			.Replace("\r", "")
			.Replace("\n", "\r\n");
		// The policy body is parsed as a MIME message so it goes through the same e-mail
		// sanitizing path.
		var html = new MimeMessage(new MemoryStream(new UTF8Encoding(false).GetBytes(htmlBody)), true);
		var sanitizer = new HtmlSanitizer.HtmlSanitizer();
		// With "data:" as both callback and prefix, embedded images become data URLs or are
		// dropped, and remote images are removed.
		result.BodyHtml = sanitizer.Sanitize(html, "data:", "data:", HtmlSanitizerOptions.RemoveRemoteImages, out _);

		return result;
	}

	/// <summary>
	/// Check if answer satisfies validation pattern.
	/// </summary>
	public static bool IsAnswerAcceptable(this SdxPolicyNote policyNote)
	{
		// An empty or null pattern accepts any answer; a null answer is tested as the empty
		// string.
		return string.IsNullOrEmpty(policyNote.ValidationPattern) || Regex.IsMatch(policyNote.Answer ?? "", policyNote.ValidationPattern);
	}

	/// <summary>
	/// Check whether the restriction with the given id is set.
	/// </summary>
	public static bool HasRestriction(this MediaAccessInfo accessInfo, string restrictionId)
	{
		// A null restriction list counts as no restrictions; with duplicate ids only the first one
		// counts.
		var r = (accessInfo.RestrictionList ?? new Restriction[0]).FirstOrDefault(x => x.Id == restrictionId);
		// The restriction is set only when its value is exactly "1".
		return (r != null && r.Value.Equals("1"));
	}
}
