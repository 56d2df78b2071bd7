using System;

namespace Obrabex.Common.RestClient
{
    /// <summary>
    /// Base of the factories that build a client's requests.
    /// </summary>
    public abstract class RestRequestFactoryBase
    {
        /// <summary>
        /// An endpoint path, relative to the client's base address.
        /// </summary>
        public class ApiUri : Uri
        {
            public ApiUri(string relativePath) : base(relativePath, UriKind.Relative)
            {
            }
        }
    }
}
