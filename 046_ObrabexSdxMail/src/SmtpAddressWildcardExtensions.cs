using System.Linq;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// A collection of SMTP address wildcard array extensions
    /// </summary>
    internal static class SmtpAddressWildcardExtensions
    {
        /// <summary>
        /// Checks if any match rules are for expanded lists
        /// </summary>
        /// <param name="wildcards">The match rules</param>
        /// <returns>True if any rule is for an expanded list</returns>
        public static bool IsExpand(this SmtpAddressWildcard[] wildcards)
        {
            // A null array yields false rather than throwing, so callers can pass an unset rule
            // list straight through.
            return wildcards?.Any(x => x.IsExpand) ?? false;
        }

        /// <summary>
        /// Checks if the provided rules match the email address
        /// </summary>
        /// <param name="wildcards">The matching rules</param>
        /// <param name="email">The email address</param>
        /// <returns>True if the rules mathc the email</returns>
        public static bool IsMatch(this SmtpAddressWildcard[] wildcards, string email)
        {
            // No expansion function is passed here, so only direct address matches are checked.
            // The null context is cast so the call binds to the overload without an expansion
            // function.
            return SmtpAddressWildcard.IsMatch(wildcards, email, (SmtpAddressWildcard.MatchContext)null);
        }

        /// <summary>
        /// Checks if the provided rules match email address or expands to the email address via the provided function
        /// </summary>
        /// <param name="wildcards">The matching rules</param>
        /// <param name="email">The email address</param>
        /// <param name="expandFunc">The function used to expand email address</param>
        /// <returns>True if the rules mathc the email or expanded email address(es)</returns>
        public static bool IsMatch(this SmtpAddressWildcard[] wildcards, string email, System.Func<string, SmtpAddressWildcard[]> expandFunc)
        {
            // Delegates with a null context, leaving the static matcher to decide how context is
            // created or skipped.
            return SmtpAddressWildcard.IsMatch(wildcards, email, expandFunc, (SmtpAddressWildcard.MatchContext)null);
        }

        /// <summary>
        /// Checks if the provided rules match email address or expands to the email address via the provided function
        /// </summary>
        /// <param name="wildcards">The matching rules</param>
        /// <param name="email">The email address</param>
        /// <param name="expandFunc">The function used to expand email address</param>
        /// <param name="context">The match context</param>
        /// <returns>True if the rules mathc the email or expanded email address(es)</returns>
        public static bool IsMatch(this SmtpAddressWildcard[] wildcards, string email, System.Func<string, SmtpAddressWildcard[]> expandFunc, SmtpAddressWildcard.MatchContext context)
        {
            // This overload exists so callers can supply their own context and share it across
            // several match calls.
            return SmtpAddressWildcard.IsMatch(wildcards, email, expandFunc, context);
        }

        /// <summary>
        /// Checks if the provided rules match email address or expands to the email address via the provided async function
        /// </summary>
        /// <param name="wildcards">The matching rules</param>
        /// <param name="email">The email address</param>
        /// <param name="expandFuncAsync">The async function used to expand email address</param>
        /// <returns>True if the rules mathc the email or expanded email address(es)</returns>
        public static Task<bool> IsMatchAsync(this SmtpAddressWildcard[] wildcards, string email, System.Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync)
        {
            // The async path has no overload without a context, so null is passed untyped here.
            // The returned task is passed through without awaiting, so exceptions surface when the
            // caller awaits.
            return SmtpAddressWildcard.IsMatchAsync(wildcards, email, expandFuncAsync, null);
        }

        /// <summary>
        /// Checks if the provided rules match email address or expands to the email address via the provided async function
        /// </summary>
        /// <param name="wildcards">The matching rules</param>
        /// <param name="email">The email address</param>
        /// <param name="expandFuncAsync">The async function used to expand email address</param>
        /// <param name="context">The match context</param>
        /// <returns>True if the rules mathc the email or expanded email address(es)</returns>
        public static Task<bool> IsMatchAsync(this SmtpAddressWildcard[] wildcards, string email, System.Func<string, Task<SmtpAddressWildcard[]>> expandFuncAsync, SmtpAddressWildcard.MatchContext context)
        {
            // The task is returned directly, not awaited, so no extra state machine is created for
            // this wrapper.
            return SmtpAddressWildcard.IsMatchAsync(wildcards, email, expandFuncAsync, context);
        }
    }
}
