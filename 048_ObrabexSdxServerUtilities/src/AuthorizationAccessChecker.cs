/*
 * Decides whether a call named "service/action" is allowed for a set of claims, using an
 * authorization policy read from configuration sections. The constructor finds the policy, builds
 * a parent checker for the policy it extends, and compiles each interface and method wildcard into
 * a regex paired with its Requirements. AccessCheck splits the call name, walks the matching
 * interfaces and methods in configuration order, and asks the extended policy only when its own
 * rules leave the answer undecided. Requirements are ordered alternatives, each an AND of units,
 * and each unit an OR over claim values with an issuer filter.
 */
namespace Obrabex.Sdx.Server.Utilities
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Security.Claims;
   using System.Security.Principal;
   using System.Text.RegularExpressions;
   using Config;

   public class AuthorizationAccessChecker : IAuthorizationAccessChecker
   {
      /// <summary>
      /// Checker for the policy named in Extends, consulted only when this policy reaches no
      /// verdict.
      /// </summary>
      private AuthorizationAccessChecker _extends;

      public AuthorizationAccessChecker() :
         this((string)null)
      { }

      public AuthorizationAccessChecker(string policyName) :
         this(new AuthorizationSection[] { AuthorizationSection.DefaultSection }, policyName)
      { }

      /// <summary>
      /// A null name tries "default" and then "*"; otherwise the first policy in any non-null
      /// section whose name equals policyName ignoring case wins, so an earlier section shadows a
      /// later duplicate, and null means not found.
      /// </summary>
      private AuthorizationPolicyElement findPolicy(IEnumerable<AuthorizationSection> sections, string policyName)
      {
         if (policyName == null)
         {
            var policy = findPolicy(sections, "default");
            if (policy == null)
               policy = findPolicy(sections, "*");
            return policy;
         }

         foreach (var section in sections)
         {
            if (section != null)
            {
               foreach (AuthorizationPolicyElement pol in section.Policies)
               {
                  if (string.Compare(pol.Name, policyName, StringComparison.OrdinalIgnoreCase) == 0)
                     return pol;
               }
            }
         }

         return null;
      }

      class Interface
      {
         public Regex NameRegex;
         public bool FinalCheck;
         public List<Method> Methods = new List<Method>();
      }

      class Method
      {
         public Regex NameRegex;
         public Requirements Requirements;
         public bool FinalCheck;
      }

      List<Interface> _interfaces = new List<Interface>();
      /// <summary>
      /// Text replacements used by expander; they are filled before any Requirements are built
      /// because the constructors call expander.
      /// </summary>
      List<KeyValuePair<string, string>> _shortcuts = new List<KeyValuePair<string, string>>();

      public AuthorizationAccessChecker(IEnumerable<AuthorizationSection> sections, string policyName = null)
      {
         var policy = findPolicy(sections, policyName);
         if (policy == null)
            throw new ArgumentOutOfRangeException("policyName", "Unknown authorization policy " + policyName);

         if (!policy.Extends.IsNullOrEmpty())
            _extends = new AuthorizationAccessChecker(sections, policy.Extends);

         // Shortcuts come from DefaultSection even when other sections were passed in.
         foreach (ShortcutElement i in AuthorizationSection.DefaultSection.Shortcuts)
            _shortcuts.Add(new KeyValuePair<string, string>(i.Key, i.Value));

         // Supplies the claim type and issuer to every required claim that leaves them empty.
         var defaults = new Defaults()
         {
            ClaimType = policy.DefaultClaimType,
            IssuerName = policy.DefaultClaimIssuerName,
         };

         foreach (InterfaceElement iface in (policy.Interfaces).EmptyIfNull())
         {
            var localIface = new Interface()
            {
               NameRegex = new Regex(iface.Name.WildcardToRegex(), RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace),
               FinalCheck = iface.FinalCheck
            };
            foreach (MethodElement m in (iface.Methods).EmptyIfNull())
            {
               var localMeth = new Method()
               {
                  NameRegex = new Regex(m.Name.WildcardToRegex(), RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace),
                  Requirements = new Requirements(m.Requires, defaults, expander),
                  FinalCheck = m.FinalCheck,
               };
               localIface.Methods.Add(localMeth);
            }
            _interfaces.Add(localIface);
         }
      }

      /// <summary>
      /// Replaces each occurrence of each key in list order, so a later shortcut can rewrite text
      /// produced by an earlier one; null or empty input is returned unchanged.
      /// </summary>
      private string expander(string p)
      {
         if (String.IsNullOrEmpty(p))
            return p;

         foreach (var s in _shortcuts)
         {
            if (p.Contains(s.Key))
               p = p.Replace(s.Key, s.Value);
         }

         return p;
      }

      /// <summary>
      /// With no identity the claim array is empty, so a matching requirement passes only if it
      /// lists no required claims.
      /// </summary>
      public bool CanBeAnonymous(string method)
      {
         return AccessCheck(method, null);
      }

      public bool AccessCheck(string method, ClaimsIdentity identity)
      {
         if (method == null)
            method = string.Empty;
         // Claims are copied once into an array because every requirement unit enumerates them
         // again.
         Claim[] identityClaims = ((identity == null) ? new Claim[] { } : identity.Claims.ToArray());

         string action = null;
         string serviceName = null;
         // Splits at the last slash: "Svc/Sub/Get" gives service "Svc/Sub" and action "Get"; no
         // slash, "Svc/" or "/Get" leaves a part empty and is denied.
         int p = method.LastIndexOf('/');
         if (p != -1)
         {
            action = method.Substring(p + 1);
            serviceName = method.Substring(0, p);
         }
         if (action.IsNullOrEmpty() || serviceName.IsNullOrEmpty())
            return false;

         // Null means undecided; only an undecided result falls through to the extended policy.
         bool? ret = null;
         foreach (var iface in _interfaces)
         {
            if (iface.NameRegex.IsMatch(serviceName))
            {
               // Reset for each matching interface, so its methods alone decide its verdict.
               ret = null;
               foreach (var m in iface.Methods)
               {
                  if (m.NameRegex.IsMatch(action))
                  {
                     // A later matching method overwrites an earlier result unless the earlier one
                     // was FinalCheck.
                     ret = m.Requirements.Check(identityClaims);
                     if (m.FinalCheck)
                        return ret ?? false;
                  }
               }
               // A false from a matching interface ends the search, while a true lets later
               // matching interfaces run; one of them can deny, or reset the result to null when
               // none of its methods match.
               if (ret == false || iface.FinalCheck)
                  return ret ?? false;
            }
         }

         if (ret == null && _extends != null)
            ret = _extends.AccessCheck(method, identity);

         return ret ?? false;
      }

      #region Private 'requirements' helper classes
      class Defaults
      {
         public string IssuerName = "{System}";
         public string ClaimType = ClaimTypes.Name;
      }

      class RequirementUnit
      {
         Claim[] _claims;
         string _issuer;

         /// <summary>
         /// The expanded value is split on '|' and trimmed, so "Admins | Users" gives two accepted
         /// claims. For Sid types each name is translated to a SID string here, or the current
         /// process user is used for "{processSid}". A name that cannot be translated throws during
         /// construction.
         /// </summary>
         public RequirementUnit(RequiredClaimElement rc, Defaults d, Func<string, string> expander)
         {
            string claimType = expander(string.IsNullOrEmpty(rc.Type) ? d.ClaimType : rc.Type);

            string[] values = expander(rc.Value ?? String.Empty).Split('|');

            _claims = new Claim[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
               string claimValue = values[i].Trim();

               string value;
               if (claimType == ClaimTypes.Sid)
               {
                  if ((string.Compare(claimValue, "{processSid}", StringComparison.OrdinalIgnoreCase) == 0)
                     || (string.Compare(claimValue, "${processSid}", StringComparison.OrdinalIgnoreCase) == 0))
                  {
                     value = WindowsIdentity.GetCurrent().User.Value;
                  }
                  else
                  {
                     value = (new NTAccount(claimValue).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier).Value;
                  }
               }
               else
               {
                  value = claimValue;
               }

               _claims[i] = new Claim(claimType, value);
            }

            string issuer = rc.IssuerName;
            if (issuer.IsNullOrEmpty())
               issuer = d.IssuerName;

            // Issuer names are compared upper-cased: the "{System}" forms map to
            // ClaimsIdentity.DefaultIssuer, the "{Windows}" forms to "AD AUTHORITY", and "*" to
            // null, which accepts any issuer; anything else throws and fails the whole checker.
            switch (issuer.ToUpperInvariant())
            {
               case "{SYSTEM}":
               case "{$SYSTEM}":
               case ClaimsIdentity.DefaultIssuer:
                  _issuer = ClaimsIdentity.DefaultIssuer;
                  break;
               case "{WINDOWS}":
               case "{$WINDOWS}":
               case "AD AUTHORITY":
                  _issuer = "AD AUTHORITY";
                  break;
               case "*":
                  _issuer = null;
                  break;

               default:
                  throw new InvalidOperationException(string.Format("Unknown claim issuer name: {0}", issuer));
            }
         }

         /// <summary>
         /// A claim matches when some required claim has the same type and the same case-sensitive
         /// value, or a required value of "*"; Sid and PrimarySid count as one type. It must also
         /// come from the set issuer, checked against either Issuer or OriginalIssuer.
         /// </summary>
         public bool Match(Claim c)
         {
            bool match = false;
            foreach (Claim re in _claims)
            {
               if (c.Type == re.Type)
               {
                  if (c.Value == re.Value || re.Value == "*")
                  {
                     match = true;
                     break;
                  }
               }

               if ((re.Type == ClaimTypes.PrimarySid)
                  || (re.Type == ClaimTypes.Sid))
               {
                  if ((c.Type == ClaimTypes.PrimarySid)
                     || (c.Type == ClaimTypes.Sid))
                  {
                     if (c.Value == re.Value || re.Value == "*")
                     {
                        match = true;
                        break;
                     }
                  }
               }
            }

            return match && (_issuer == null || (_issuer.Equals(c.Issuer) || _issuer.Equals(c.OriginalIssuer)));
         }

      }

      class Requirement
      {
         bool _not;
         List<RequirementUnit> _data = new List<RequirementUnit>();

         public Requirement(RequireElement r, Defaults d, Func<string, string> expander)
         {
            _not = r.Not;
            foreach (RequiredClaimElement item in r.Items)
            {
               _data.Add(new RequirementUnit(item, d, expander));
            }
         }

         public bool Not { get { return _not; } }

         /// <summary>
         /// Every unit must be matched by at least one identity claim; a requirement with no units
         /// always passes.
         /// </summary>
         internal bool Check(IEnumerable<Claim> identityClaims)
         {
            foreach (RequirementUnit ru in _data)
            {
               bool result = false;
               foreach (var ici in identityClaims)
               {
                  if (ru.Match(ici))
                  {
                     result = true;
                     break;
                  }
               }
               if (!result)
                  return false;
            }

            return true;
         }
      }

      class Requirements
      {
         List<Requirement> _data = new List<Requirement>();

         public Requirements(RequireCollection requireCollection, Defaults d, Func<string, string> expander)
         {
            foreach (RequireElement item in requireCollection)
            {
               _data.Add(new Requirement(item, d, expander));
            }
         }

         /// <summary>
         /// The first satisfied requirement decides: a plain one grants and a Not one denies.
         /// Example: with [Not Guests, Users], a caller holding both claims is denied because Not
         /// Guests comes first. If none is satisfied, the result is false.
         /// </summary>
         public bool Check(IEnumerable<Claim> identityClaims)
         {
            foreach (Requirement r in _data)
            {
               if (r.Check(identityClaims))
               {
                  return !r.Not;
               }
            }

            return false;
         }
      }
      #endregion Private 'requirements' helper classes
   }
}
