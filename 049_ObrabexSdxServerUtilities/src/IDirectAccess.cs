/*
 * Declares a Uri lookup for a storage key, with the HTTP method defaulting to GET.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using System;

    public interface IDirectAccess
    {
        Uri GetDirectUrl(StorageKey key, string method = "GET");
    }
}
