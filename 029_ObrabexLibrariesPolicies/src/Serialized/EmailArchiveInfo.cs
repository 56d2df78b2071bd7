/*
 * Email archive settings that the policy store builds from server environment values.
 */
namespace Obrabex.Libraries.Policies.Serialized
{
    using System;

    [Serializable]
    public class EmailArchiveInfo
    {
        public string DisplayName { get; set; }

        public string Url { get; set; }

        public EarDisplayMode DisplayMode { get; set; }
    }
}
