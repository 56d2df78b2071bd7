/*
 * Exposes the static Settings.UserSettings registry values through IClientConfiguration and
 * IUserSettings, and builds per-server, per-user cache file paths under local application data.
 * StoredFilePath cuts the server string to its first '|'-separated part with SwitchServer, appends
 * the UPN, creates that folder and returns the file path inside it.
 */
using System;
using System.IO;
using System.Linq;
using Obrabex.Libraries.MachineEnvironments.Settings;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Libraries.MachineEnvironments
{
    public sealed class ClientConfiguration : IClientConfiguration, IUserSettings
    {
        public IUserSettings UserSettings()
        {
            return this;
        }

        /// <summary>
        /// WSFedMode defaults to -1 when unset, so an absent setting still makes AutoWsfed true;
        /// only a stored 0 turns it off.
        /// </summary>
        public bool AutoWsfed => Settings.UserSettings.WSFedMode != 0;

        public string LftStorageUrl => Settings.UserSettings.LftStorageUrl;

        public bool LftAttachManifest => Settings.UserSettings.LftAttachManifest;

        public TimeSpan RetryInterval => Settings.UserSettings.RetryInterval;

        public int RetryAttempts => Settings.UserSettings.RetryAttempts;

        public int MaxUploads => Settings.UserSettings.MaxUploads;

        public TimeSpan? GetRetryInterval(int retryCount)
        {
            // Retry counts from 0 to RetryAttempts inclusive all get the same fixed interval; with
            // 3 attempts, a count of 3 still returns the interval and 4 returns null.
            if (retryCount < 0 || RetryAttempts < retryCount)
            {
                return null;
            }

            return RetryInterval;
        }

        private static string SwitchServer(string server = "")
        {
            if (string.IsNullOrEmpty(server))
            {
                server = AuthServerProfile.Current.AuthenticationServer;
            }

            if (string.IsNullOrEmpty(server) || !server.Contains('|'))
            {
                return server;
            }

            // An empty server falls back to the current authentication server; "a|b" yields "a",
            // and "|b" yields "b" because empty entries are dropped.
            return server.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// The cache root is LocalApplicationData\obrabex\6\&lt;host&gt;, so each server gets its
        /// own profile directory.
        /// </summary>
        private string SwitchProfileDirectory(string esiHost)
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(root, "obrabex", "6", SwitchServer(esiHost));
        }

        private string CacheFolderRoot(string esiHost, string userPrincipleName)
        {
            return Path.Combine(SwitchProfileDirectory(esiHost), userPrincipleName);
        }

        string IClientConfiguration.StoredFilePath(string esiHost, string upn, string fileName)
        {
            var cacheFolderRoot = CacheFolderRoot(esiHost, upn);
            Directory.CreateDirectory(cacheFolderRoot);

            return Path.Combine(cacheFolderRoot, fileName);
        }
    }
}
