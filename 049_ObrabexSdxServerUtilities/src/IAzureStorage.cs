/*
 * Declares an account name and a table Uri built from an optional expiration.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using System;

    public interface IAzureStorage
    {
        string AccountName { get; }

        Uri GetTableSas(DateTime? expiration);
    }
}
