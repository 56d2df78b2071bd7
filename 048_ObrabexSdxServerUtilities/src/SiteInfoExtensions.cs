/*
 * Builds an unopened DbConnection from a configured name, a siteinfo id prefixed with "@", or a
 * literal connection string, checked in that order. Strings from the application configuration or
 * given as literals go through the site keychain's substring decryption when a keychain exists;
 * strings from siteinfo do not. An explicit providerName overrides the resolved provider, and
 * SqlClient is used when neither gives one.
 */
using System.Data.Common;
using System.Configuration;
using System;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.Server.Utilities
{
    public static class SiteInfoExtensions
    {
        public static DbConnection CreateDbConnection(this SiteInfo siteInfo, string connectionString, string providerName = null)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            // Stays the raw argument when neither lookup matches, so literal connection strings
            // pass through.
            string actualConnectionString = connectionString; // would be exact copy in case non-@ string has been specified
            string actualProviderName = null;
            var csSettings = ConfigurationManager.ConnectionStrings[connectionString];
            bool canDecrypt = true;

            // A configured name wins even when it begins with "@".
            if (csSettings != null) // system-wide connection strings
            {
                actualConnectionString = csSettings.ConnectionString; // configured value
                actualProviderName = csSettings.ProviderName;
            }
            else if (connectionString.StartsWith("@") && siteInfo != null) // siteinfo connection strings
            {
                // "@Main" looks up database id "Main"; with a null siteInfo the "@" string is used
                // as a literal instead.
                var simpleConnString = connectionString.Substring(1);
                string connStringFromSI = siteInfo.GetConnectionString(simpleConnString, false);
                if (connStringFromSI != null)
                {
                    actualConnectionString = connStringFromSI;
                    actualProviderName = siteInfo.GetProviderName(simpleConnString);
                    canDecrypt = false;
                }

                // An unknown id throws rather than falling back to the "@" text.
                if (connStringFromSI == null)
                {
                    throw new InvalidOperationException("Database with ID='" + simpleConnString + "' not found in siteinfo.xml");
                }
            }

            // decrypt unless the connection string came from siteinfo
            if (canDecrypt && siteInfo != null && siteInfo.KeychainExists)
            {
                actualConnectionString = siteInfo.Keychain.DecryptSubstrings(actualConnectionString, SiteInfo.EscapeSqlConnString);
            }

            // explicitly specified provider takes precedence
            if (!string.IsNullOrEmpty(providerName))
            {
                actualProviderName = providerName;
            }
            // default to sql
            if (string.IsNullOrEmpty(actualProviderName))
            {
                actualProviderName = "System.Data.SqlClient";
            }

            // GetFactory throws for an unregistered provider name; the caller owns and must open
            // and dispose the returned connection.
            DbConnection conn = DbProviderFactories.GetFactory(actualProviderName).CreateConnection();
            conn.ConnectionString = actualConnectionString;
            return conn;

        }
    }
}
