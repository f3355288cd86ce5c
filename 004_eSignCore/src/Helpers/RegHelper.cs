/*
 * Stores application settings and startup switches for the current user in the Windows registry.
 * Typed values live under one fixed key in HKEY_CURRENT_USER. GetValue reads and converts them,
 * returning a default on any failure, while SetValue creates the key on first write. Startup
 * entries for the updater and the ws server are handed to Win32Helper under two fixed entry names.
 * OpenInstalltionKey opens the per-user uninstall entry.
 */
using Microsoft.Win32;

namespace eSign.Core.Helpers
{
    public static class RegHelper
    {
        private const string AppRegKey = @"SOFTWARE\AlraLia\v2";
        private const string RK_STARTUP_WS = "AlraLia-v2-ws";
        private const string RK_STARTUP_UPDATE = "AlraLia-v2-update";

        public static bool IsUpdaterStartupEnabled()
        {
            return Win32Helper.IsStartupEnabled(RK_STARTUP_UPDATE);
        }
        public static bool IsWsServerStartupEnabled()
        {
            return Win32Helper.IsStartupEnabled(RK_STARTUP_WS);
        }
        public static void EnableUpdaterStartup(bool enabled)
        {
            Win32Helper.EnableStartup(RK_STARTUP_UPDATE, Config.VERB_UPDATER, enabled);
        }
        public static void EnableWsServerStartup(bool enabled)
        {
            Win32Helper.EnableStartup(RK_STARTUP_WS, Config.VERB_WS_SERVER, enabled);
        }

        /// <summary>
        /// Returns null when the uninstall entry does not exist; otherwise the caller owns the
        /// returned key and must dispose it.
        /// </summary>
        public static RegistryKey OpenInstalltionKey(bool writable)
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AlraLia";
            return Registry.CurrentUser.OpenSubKey(key, writable);
        }

        /// <summary>
        /// A missing key, a failed conversion or any other exception yields defaultValue. For a
        /// value type a missing value also yields defaultValue, because converting null to a value
        /// type throws.
        /// </summary>
        public static T GetValue<T>(string name, T defaultValue = default)
        {
            try
            {
                using RegistryKey appkey = Registry.CurrentUser.OpenSubKey(AppRegKey);
                if (appkey == null)
                {
                    return defaultValue;
                }
                // The registry keeps a long (and a bool) as text, so the stored value is converted
                // back to T rather than cast.
                return (T)System.Convert.ChangeType(appkey.GetValue(name), typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Exceptions are not caught here, unlike in GetValue. The key is created when absent, so
        /// the first write also works on a fresh profile.
        /// </summary>
        public static void SetValue<T>(string name, T value)
        {
            using RegistryKey appkey = Registry.CurrentUser.OpenSubKey(AppRegKey, true);
            if (appkey == null)
            {
                using RegistryKey sk = Registry.CurrentUser.CreateSubKey(AppRegKey);
                sk.SetValue(name, value);
            }
            else
            {
                appkey.SetValue(name, value);
            }
        }
    }
}
