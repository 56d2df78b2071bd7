/*
 * Defines the role and feature claim URIs as string constants built from shared prefixes, and the
 * static helpers that classify, validate, expand and reduce sets of them. When the type first
 * loads, reflection collects every const value into AllRoles, and the static constructor then
 * builds the lookup sets that IsValid, IsFederationRelevant and NormalizeCase read. Expand and
 * InverseExpand walk the fixed ladder Admin > PowerUser > Auditor > Creator > User in opposite
 * directions. Optimize collapses a role set down to its highest rungs on that ladder and drops
 * calculated or unknown values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Known roles.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
    public static class Role
    {
        /// <summary>
        /// Every role URI starts with this prefix, and NormalizeCase prepends it to short names.
        /// Constants whose names end in "Base" are prefixes, not roles, so getAllRoles leaves them
        /// out of AllRoles.
        /// </summary>
        public const string Base = "http://sdx.obrabex.com/identity/v1/claims/role/";

        #region SDX roles

        public const string User = Base + "user";
        public const string Creator = Base + "creator";
        public const string Auditor = Base + "auditor";
        public const string PowerUser = Base + "powerUser";
        public const string Admin = Base + "admin";
        public const string Helpdesk = Base + "helpdesk";
        public const string Gateway = Base + "gateway";
        public const string Inviter = Base + "inviter";
        public const string Partner = Base + "partner";
        public const string BillingManager = Base + "billingManager";
        public const string SharedAccount = Base + "sharedAccount";
        public const string Workspace = Base + "workspace";
        public const string GroupMailbox = Base + "groupMailbox";
        public const string Foreign = Base + "foreign";

        /// <summary>
        /// IsDefend recognises the roles below by an ordinal prefix test on this value.
        /// </summary>
        public const string Defend_Base = Base + "defend/";
        public const string Defend_None = Defend_Base + "none";
        public const string Defend_Administrator = Defend_Base + "administrator";
        public const string Defend_Analyst = Defend_Base + "analyst";
        public const string Defend_Auditor = Defend_Base + "auditor";
        public const string Defend_ReadOnly = Defend_Base + "readOnly";
        public const string Defend_Configuration = Defend_Base + "configuration";

        /// <summary>
        /// IsPrevent recognises the roles below by an ordinal prefix test on this value.
        /// </summary>
        public const string Prevent_Base = Base + "prevent/";
        public const string Prevent_None = Prevent_Base + "none";
        public const string Prevent_Limited = Prevent_Base + "limited";
        public const string Prevent_ReadOnly = Prevent_Base + "readOnly";
        public const string Prevent_Auditor = Prevent_Base + "auditor";
        public const string Prevent_Analyst = Prevent_Base + "analyst";

        #endregion

        #region Calculated roles

        /// <summary>
        /// IsCalculated finds these roles by the substring "/role/calculated/", which this prefix
        /// contains, not by a lookup in a list.
        /// </summary>
        public const string Calculated_Base = Base + "calculated/";
        public const string Calculated_Expired = Calculated_Base + "expired";
        public const string Calculated_PersonalUser = Calculated_Base + "personalUser";
        public const string Calculated_OrganizationalUser = Calculated_Base + "organizationalUser";
        public const string Calculated_PaidAccount = Calculated_Base + "paidAccount";
        public const string Calculated_SubscriberAccount = Calculated_Base + "subscriberAccount";
        public const string Calculated_TrialAccount = Calculated_Base + "trialAccount";
        public const string Calculated_Staff = Calculated_Base + "staff";
        public const string Calculated_RootHelpDesk = Calculated_Base + "rootHelpdesk";
        public const string Calculated_CanNewWebMail = Calculated_Base + "canNewWebMail";
        public const string Calculated_LimitedUser = Calculated_Base + "limitedUser";
        public const string Calculated_Root = Calculated_Base + "root";
        public const string Calculated_GatewayDecrypt = Calculated_Base + "gatewayDecrypt";
        public const string Calculated_RootGateway = Calculated_Base + "rootGateway";
        public const string Calculated_ReducedPrivileges = Calculated_Base + "reduced";
        public const string Calculated_StaffPackageAccess = Calculated_Base + "staffPackageAccess";
        public const string Calculated_PartnerPackageAccess = Calculated_Base + "partnerPackageAccess";
        public const string Calculated_ViaGateway = Calculated_Base + "viaGateway";
        public const string Calculated_ViaRootGateway = Calculated_Base + "viaRootGateway";
        public const string Calculated_Rbp = Calculated_Base + "rbp";

        #endregion

        #region Features

        /// <summary>
        /// Features use their own root rather than Base, but IsCalculated still treats any value
        /// containing "/feature/" as calculated, so Optimize drops them.
        /// </summary>
        public const string Feature_Base = "http://sdx.obrabex.com/feature/";
        public const string Feature_Billing = Feature_Base + "billing";
        public const string Feature_OrgStructure = Feature_Base + "orgStructure";
        public const string Feature_DebugServer = Feature_Base + "debugServer";
        public const string Feature_Gateway = Feature_Base + "gateway";
        public const string Feature_Workspace = Feature_Base + "workspace";
        /// <summary>
        /// Its name does not end in "Base", so this value, trailing slash included, is collected
        /// into AllRoles as a role of its own.
        /// </summary>
        public const string Feature_Branding = Feature_Base + "branding/";
        public const string Feature_GatewayDecryption = Feature_Base + "gatewayDecryption";
        public const string Feature_SSOOverride = Feature_Base + "ssoOverride";
        public const string Feature_Reporting = Feature_Base + "reporting";
        public const string Feature_SharedAccounts = Feature_Base + "sharedAccounts";
        #endregion

        /// <summary>
        /// Static field initializers run in text order before the static constructor body, so
        /// AllRoles is filled before the constructor reads it. getAllRoles reads only const values,
        /// so it needs no other static state.
        /// </summary>
        public static readonly string[] AllRoles = getAllRoles();

        /// <summary>
        /// Backs IsFederationRelevant through a HashSet, which keeps one copy of any repeated
        /// entry.
        /// </summary>
        public static readonly string[] FederationRelevantRoles = new string[] {
            Calculated_LimitedUser,
            Workspace,
            Gateway,
            Calculated_GatewayDecrypt,
            Admin, PowerUser, Auditor, User, Creator,
            Calculated_GatewayDecrypt,
            Calculated_TrialAccount,
            Foreign,
            Calculated_OrganizationalUser,
            Defend_Administrator, Defend_Analyst, Defend_Auditor, Defend_ReadOnly, Defend_Configuration, Defend_None,
            Prevent_Limited, Prevent_Analyst, Prevent_None, Prevent_Auditor, Prevent_ReadOnly
        };

        /// <summary>
        /// Uses the default ordinal, case-sensitive comparer, so IsValid rejects a role that
        /// differs only in case. Callers can canonicalise first with NormalizeCase.
        /// </summary>
        private static readonly HashSet<string> s_rolesHash = new HashSet<string>();
        private static readonly HashSet<string> s_fedRelevant;
        /// <summary>
        /// Maps any casing of a known role to its canonical form. ToDictionary throws on keys equal
        /// under OrdinalIgnoreCase, so two constants that differ only in case would make the type
        /// fail to initialise.
        /// </summary>
        private static readonly Dictionary<string, string> s_caseMap;

        static Role()
        {
            foreach (var r in AllRoles)
                s_rolesHash.Add(r);

            s_fedRelevant = new HashSet<string>(FederationRelevantRoles);
            s_caseMap = AllRoles.ToDictionary(x => x, x => x, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Exact, case-sensitive membership test. A null role simply gives false.
        /// </summary>
        public static bool IsFederationRelevant(string role)
        {
            return s_fedRelevant.Contains(role);
        }

        /// <summary>
        /// A substring test, so any string holding "/role/calculated/" or "/feature/" counts,
        /// whether or not it is a known constant. Null gives false.
        /// </summary>
        public static bool IsCalculated(string role)
        {
            return role != null && (role.Contains("/role/calculated/") || role.Contains("/feature/"));
        }

        /// <summary>
        /// Only values collected into AllRoles pass, features included. The comparison is
        /// case-sensitive.
        /// </summary>
        public static bool IsValid(string role)
        {
            return role != null && s_rolesHash.Contains(role);
        }

        /// <summary>
        /// Lazy: nothing runs until enumeration, and a null sequence throws only then. Results are
        /// not de-duplicated, so {Admin, User} yields User twice.
        /// </summary>
        public static IEnumerable<string> Expand(IEnumerable<string> role)
        {
            foreach (var r in role)
                foreach (var e in Expand(r))
                    yield return e;
        }

        public static IEnumerable<string> InverseExpand(IEnumerable<string> role)
        {
            foreach (var r in role)
                foreach (var e in InverseExpand(r))
                    yield return e;
        }

        /// <summary>
        /// Yields the role itself followed by every role above it on the ladder. For example,
        /// Creator gives Creator, Admin, PowerUser, Auditor. Roles outside the ladder, and Admin
        /// itself, yield only themselves.
        /// </summary>
        public static IEnumerable<string> InverseExpand(string role)
        {
            yield return role;

            if (role == PowerUser)
                yield return Admin;
            else if (role == Auditor)
            {
                yield return Admin; yield return PowerUser;
            }
            else if (role == Creator)
            {
                yield return Admin; yield return PowerUser; yield return Auditor;
            }
            else if (role == User)
            {
                yield return Admin; yield return PowerUser; yield return Auditor; yield return Creator;
            }
        }

        /// <summary>
        /// Yields the role itself followed by every role it implies. For example, PowerUser gives
        /// PowerUser, Auditor, Creator, User. This must stay the mirror of InverseExpand.
        /// </summary>
        public static IEnumerable<string> Expand(string role)
        {
            yield return role;
            if (role == Admin)
            {
                yield return PowerUser;
                yield return Auditor;
                yield return Creator;
                yield return User;
            }
            else if (role == PowerUser)
            {
                yield return Auditor;
                yield return Creator;
                yield return User;
            }
            else if (role == Creator)
            {
                yield return User;
            }
            else if (role == Auditor)
            {
                yield return Creator;
                yield return User;
            }
        }

        /// <summary>
        /// Returns a new set, so the input is left as it was. Example: {Admin, PowerUser, User,
        /// Calculated_Staff, Calculated_LimitedUser} keeps Admin and drops PowerUser, User and
        /// Calculated_Staff. The result is {Admin, Calculated_LimitedUser}.
        /// </summary>
        public static HashSet<string> Optimize(IEnumerable<string> roles)
        {
            var set = new HashSet<string>(roles);
            var c = set.Count;
            var isAdmin = false;
            var isPowerUser = false;
            var isAuditor = false;
            var isCreator = false;
            var isUser = false;

            // The flags cascade downward, so holding a higher role marks every lower rung as
            // implied, just as Expand does.
            if (set.Contains(Admin))
            {
                isAdmin = isPowerUser = isAuditor = isCreator = isUser = true;
            }
            if (set.Contains(PowerUser))
            {
                isPowerUser = isAuditor = isCreator = isUser = true;
            }
            if (set.Contains(Auditor))
            {
                isAuditor = isCreator = isUser = true;
            }
            if (set.Contains(Creator))
            {
                isCreator = isUser = true;
            }

            // Each implied lower role is removed, and Inviter goes too when Admin is present.
            // Roles at the top of what was held stay in the set.
            if (isAdmin) set.Remove(PowerUser);
            if (isPowerUser) set.Remove(Auditor);
            if (isAdmin) set.Remove(Inviter);
            if (isAuditor) set.Remove(Creator);
            if (isCreator) set.Remove(User);

            // Calculated roles and features are stripped because they are derived rather than
            // granted. Calculated_LimitedUser is the one exception that survives. Strings not in
            // AllRoles are dropped as well.
            set.RemoveWhere(x => (IsCalculated(x) && x != Calculated_LimitedUser) || !IsValid(x));

            return set;
        }

        /// <summary>
        /// Reflects over the public static fields of Role to build the list, so adding a const here
        /// adds a role without any other change.
        /// </summary>
        private static string[] getAllRoles()
        {
            var allRoles = new List<string>();
            var constants = typeof(Role).GetFields(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
            foreach (var c in constants)
            {
                // Keeps only compile-time constants and skips the prefix constants. Readonly
                // arrays such as AllRoles are not literals, so they never match.
                if (c.IsLiteral && !c.Name.EndsWith("Base") && !c.IsInitOnly)
                    allRoles.Add((string)c.GetRawConstantValue());
            }
            return allRoles.ToArray();
        }

        /// <summary>
        /// Null counts as core, because both prefix tests return false for null.
        /// </summary>
        public static bool IsCore(string s)
        {
            return !IsPrevent(s) && !IsDefend(s);
        }

        public static bool IsPrevent(string s)
        {
            return s?.StartsWith(Prevent_Base, StringComparison.Ordinal) ?? false;
        }

        public static bool IsDefend(string s)
        {
            return s?.StartsWith(Defend_Base, StringComparison.Ordinal) ?? false;
        }

        /// <summary>
        /// Accepts either a short name such as "ADMIN", which gets Base prepended, or a full role
        /// URI. On a match, role becomes the canonical casing, for example Base + "admin", and true
        /// is returned. On false, role may already carry the added prefix.
        /// </summary>
        public static bool NormalizeCase(ref string role)
        {
            if (role == null)
                return false;

            // This prefix check uses the default culture-sensitive, case-sensitive comparison.
            if (!role.StartsWith(Base))
                role = Base + role;

            if (s_caseMap.TryGetValue(role, out var role2))
            {
                role = role2;
                return true;
            }

            return false;
        }
    }
}
