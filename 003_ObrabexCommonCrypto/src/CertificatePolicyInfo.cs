/*
 * Holds a certificate policy list with its critical flag; IsAny is true when the flag is off or
 * the list contains the one identifier it checks, and ToString prefixes critical lists with "!".
 */
using System;

namespace Obrabex.Common.Crypto
{
    [Serializable]
    public class CertificatePolicyInfo
    {
        public bool IsCritical;

        public string[] Policies;

        public bool IsAny
        {
            get { return !IsCritical || (Policies != null && Array.IndexOf(Policies, "2.5.29.32.0") != -1); }
        }

        public override string ToString()
        {
            return (IsCritical ? "!{" : "{") + String.Join(", ", Policies ?? new string[0]) + "}";
        }
    }
}
