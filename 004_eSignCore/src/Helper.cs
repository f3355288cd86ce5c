/*
 * Static helpers for locating the running application, comparing versions, building per-user and
 * temp paths, and formatting or parsing numbers. Several methods assume an install layout where
 * each version runs from an "app-<version>" folder beside a launcher in the parent folder.
 * GetEntryAssembly is the shared starting point for that path logic. Where a secondary AppDomain
 * runs this code, ForwardEntryAssembly must be called on it first. Numbers are always written with
 * the invariant culture, and a comma after the first character switches parsing to the vi-vn
 * culture.
 */
using eSign.Core.Helpers;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace eSign.Core
{
    public static class Helper
    {
        /// <summary>
        /// Created on the first GetVnCulture call and reused after that.
        /// </summary>
        static System.Globalization.CultureInfo s_cacheCulture = null;

        /// <summary>
        /// Key for the AppDomain data slot that ForwardEntryAssembly fills and GetEntryAssembly
        /// reads back.
        /// </summary>
        const string DDK_ENTRY_ASM = "esign_entry_asm";
        public static string GetAssemblyDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        /// <summary>
        /// Assembly.GetEntryAssembly returns null in a domain not started from a managed
        /// executable, so the value stored by ForwardEntryAssembly is used instead.
        /// </summary>
        public static Assembly GetEntryAssembly()
        {
            return Assembly.GetEntryAssembly() ?? AppDomain.CurrentDomain.GetData(DDK_ENTRY_ASM) as Assembly;
        }
        /// <summary>
        /// Call this on a new domain before code running there needs the entry assembly; it stores
        /// this domain's entry assembly in the new domain's data.
        /// </summary>
        public static void ForwardEntryAssembly(AppDomain domain)
        {
            domain.SetData(DDK_ENTRY_ASM, GetEntryAssembly());
        }
        /// <summary>
        /// Starts the launcher and returns without waiting; disposing the Process object only
        /// releases its handle and leaves the child running.
        /// </summary>
        public static void StartAppProcess(string args = null)
        {
            var psi = new ProcessStartInfo
            {
                FileName = GetLauncherPath(),
                Arguments = args,
                RedirectStandardOutput = false,
                RedirectStandardError = false
            };
            using (var p = new Process())
            {
                p.StartInfo = psi;
                p.Start();
            }
        }
        public static Version GetAppVersion()
        {
            var assembly = GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version;
        }
        /// <summary>
        /// Compares the first three dot-separated parts as strings and reports the highest level
        /// that differs: "1.2.3" and "1.3.0" give Minor. Because the compare is textual, "1.02.3"
        /// against "1.2.3" also gives Minor. Fewer than three parts on either side gives None.
        /// </summary>
        public static VersionDifference VersionDiff(string oldVer, string newVer)
        {
            if (string.IsNullOrEmpty(oldVer) || string.IsNullOrEmpty(newVer))
            {
                return VersionDifference.None;
            }

            var a = oldVer.Split('.');
            var b = newVer.Split('.');
            if (a.Length < 3 || b.Length < 3)
            {
                return VersionDifference.None;
            }
            if (a[0] != b[0])
            {
                return VersionDifference.Major;
            }
            if (a[1] != b[1])
            {
                return VersionDifference.Minor;
            }
            if (a[2] != b[2])
            {
                return VersionDifference.Patch;
            }
            return VersionDifference.None;
        }
        /// <summary>
        /// A string that System.Version cannot parse, null included, sorts below any parsable one:
        /// ("abc", "1.0") gives -1, and two unparsable strings give 0.
        /// </summary>
        public static int VersionCompare(string v1, string v2)
        {
            Version vv1 = null;
            Version vv2 = null;
            try
            {
                vv1 = new Version(v1);
            }
            catch
            {
            }
            try
            {
                vv2 = new Version(v2);
            }
            catch
            {
            }
            if (vv1 == null && vv2 == null)
            {
                return 0;
            }
            if (vv1 == null)
            {
                return -1;
            }
            if (vv2 == null)
            {
                return 1;
            }
            return vv1.CompareTo(vv2);
        }
        /// <summary>
        /// Returns the text after an "app-" prefix on the entry assembly's folder, matched
        /// case-insensitively: "app-2.1.0" gives "2.1.0". Any other folder name gives null.
        /// </summary>
        public static string GetInstalledVersion()
        {
            var assembly = GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var dirName = Path.GetFileName(Path.GetDirectoryName(assembly.Location));
            if (!dirName.StartsWith("app-", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return dirName.Substring(4);
        }
        /// <summary>
        /// Scans the parent of the running "app-" folder and returns the highest version among its
        /// sibling "app-" folders. Versions are ordered as System.Version, so "app-2.10.0" beats
        /// "app-2.9.0", which a string sort would not. Suffixes that fail to parse are skipped. The
        /// result is null when the app is not in an "app-" folder or when no suffix parses.
        /// </summary>
        public static string GetLatestInstalledVersion()
        {
            var assembly = GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var dir = Path.GetDirectoryName(assembly.Location);
            var dirName = Path.GetFileName(dir);
            if (!dirName.StartsWith("app-", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            dir = Path.GetDirectoryName(dir);

            return Directory.GetDirectories(dir)
                .Select(x => Path.GetFileName(x))
                .Where(x => x.StartsWith("app-", StringComparison.OrdinalIgnoreCase))
                .Select(x => {
                    // Folders with suffixes that fail to parse become null here and are filtered
                    // out by the next step.
                    try
                    {
                        return new Version(x.Substring(4));
                    }
                    catch
                    {
                        return (Version)null;
                    }
                })
                .Where(x => x != null)
                .OrderByDescending(x => x)
                .Select(x => x.ToString())
                .FirstOrDefault();
        }
        /// <summary>
        /// Per-user data root under the local application data folder, with a fixed versioned
        /// subpath; the signature, settings and log paths below are built on it.
        /// </summary>
        public static string GetUserDataDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DaldaZa", "eSign", "v2");
        }
        public static string GetSignatureDir()
        {
            return Path.Combine(GetUserDataDir(), "sgns");
        }
        /// <summary>
        /// Signatures shipped next to this assembly, as opposed to the per-user copy from
        /// GetSignatureDir.
        /// </summary>
        public static string GetBuiltInSignatureDir()
        {
            return Path.Combine(GetAssemblyDir(), "sgns");
        }
        public static string GetSettingsPath()
        {
            return Path.Combine(GetUserDataDir(), Config.SettingsFileName);
        }
        public static string GetLogsPath()
        {
            return Path.Combine(GetUserDataDir(), "logs");
        }
        /// <summary>
        /// Adds the same subpath as GetUserDataDir, but under the temp folder.
        /// </summary>
        public static string GetAppTmpDir()
        {
            // Falls back to the system temp folder where TEMP is unset (Mono on Linux).
            return Path.Combine(Path.GetFullPath(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath()), "DaldaZa", "eSign", "v2");
        }
        /// <summary>
        /// The registry key is disposed once the path has been resolved.
        /// </summary>
        public static string GetLauncherPath()
        {
            using (var instRegKey = RegHelper.OpenInstalltionKey(false))
            {
                return GetLauncherPath(instRegKey);
            }
        }
        /// <summary>
        /// Resolves the launcher path in this order. First, the registry InstallLocation value
        /// joined with the entry assembly's file name. Next, that file name two folder levels up,
        /// if the file exists: root\app-2.1.0\x.exe gives root\x.exe. Otherwise, the entry
        /// assembly's own path.
        /// </summary>
        public static string GetLauncherPath(RegistryKey instRegKey)
        {
            string path = GetEntryAssembly().Location;

            var fileName = Path.GetFileName(path);
            if (instRegKey != null)
            {
                var locationObj = instRegKey.GetValue("InstallLocation");
                if (locationObj != null)
                {
                    var location = (string)locationObj;
                    if (location != null && location.Length > 0)
                    {
                        return Path.Combine(location, fileName);
                    }
                }
            }
            var launcherPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(path)), fileName);
            if (File.Exists(launcherPath))
            {
                path = launcherPath;
            }

            return path;
        }
        static System.Globalization.CultureInfo GetVnCulture()
        {
            if (s_cacheCulture == null)
            {
                s_cacheCulture = new System.Globalization.CultureInfo("vi-vn");
            }
            return s_cacheCulture;
        }
        /// <summary>
        /// Formatting always uses the invariant culture, so output has '.' decimals whatever the
        /// machine's locale is.
        /// </summary>
        public static string NumberToDataString(float num)
        {
            return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string NumberToDataString(double num)
        {
            return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string NumberToDataString(int num)
        {
            return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// A comma after the first character selects vi-vn, where the comma is the decimal
        /// separator: "1,5" parses to 1.5. float.Parse's default style also allows '.' group
        /// separators there, so "1.234,5" gives 1234.5. Any other input is parsed with the
        /// invariant culture.
        /// </summary>
        public static float ParseDataFloat(string val)
        {
            if (val.IndexOf(',') > 0)
            {
                return float.Parse(val, GetVnCulture());
            }
            return float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
        }
        public static double ParseDataDouble(string val)
        {
            if (val.IndexOf(',') > 0)
            {
                return double.Parse(val, GetVnCulture());
            }
            return double.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// NumberStyles.Float allows no group separators, so unlike ParseDataFloat this rejects
        /// "1.234,5" and returns false.
        /// </summary>
        public static bool TryParseDataFloat(string val, out float value)
        {
            var fmt = val.IndexOf(',') > 0 ? GetVnCulture() : System.Globalization.CultureInfo.InvariantCulture;
            return float.TryParse(val, System.Globalization.NumberStyles.Float, fmt, out value);
        }
        public static bool TryParseDataDouble(string val, out double value)
        {
            var fmt = val.IndexOf(',') > 0 ? GetVnCulture() : System.Globalization.CultureInfo.InvariantCulture;
            return double.TryParse(val, System.Globalization.NumberStyles.Float, fmt, out value);
        }
    }
}
