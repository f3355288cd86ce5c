using System;
using System.IO;

namespace eSign.Core.Migrations
{
    /// <summary>
    /// Where the older version kept its data: a folder under the user's documents.
    /// </summary>
    internal static class MigrationUtils
    {
        public static string GetV1UserDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Daldaza JSC", "VelviDor");
        }
        public static string GetV1SettingsPath()
        {
            return Path.Combine(GetV1UserDir(), "settings.ini");
        }
        public static string GetV1SignatureDir()
        {
            return Path.Combine(GetV1UserDir(), "sgns");
        }
    }
}
