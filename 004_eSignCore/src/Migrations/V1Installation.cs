using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace eSign.Core.Migrations
{
    /// <summary>
    /// The older version's entry in the current user's installed programs, if there is one.
    /// </summary>
    public sealed class V1Installation : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VelviDor";

        private readonly RegistryKey _key;

        private V1Installation(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Null when the older version is not installed.
        /// </summary>
        public static V1Installation Find()
        {
            var key = Registry.CurrentUser.OpenSubKey(UninstallKey) ?? Registry.LocalMachine.OpenSubKey(UninstallKey);
            return key == null ? null : new V1Installation(key);
        }

        /// <summary>
        /// Runs the older version's uninstaller and waits for it.
        /// </summary>
        public void Uninstall()
        {
            var command = _key.GetValue("QuietUninstallString") as string ?? _key.GetValue("UninstallString") as string;
            if (string.IsNullOrEmpty(command)) return;
            using (var p = Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + command + "\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                p?.WaitForExit();
            }
        }

        public void Dispose()
        {
            _key.Dispose();
        }
    }
}
