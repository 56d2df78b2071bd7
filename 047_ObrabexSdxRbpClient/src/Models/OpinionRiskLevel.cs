using System.Reflection;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    [Obfuscation(Exclude = true)]
    public enum OpinionRiskLevel
    {
        /// <summary>
        /// Low, Medium and High follow implicitly as 1, 2 and 3.
        /// </summary>
        Unknown = 0,
        Low,
        Medium,
        High,
        // The add-in's name for no opinion risk.
        None = Unknown
    }
}
