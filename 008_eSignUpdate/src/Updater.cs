/*
 * Wraps Squirrel's UpdateManager for installer events, update checks and restarts.
 * GetUpdateManager caches one manager in s_updateMgr, built by CreateManager, which returns null
 * on any failure, so callers check for null; Cleanup disposes the cached manager.
 * HandleInstallerEvent connects Squirrel's install, update, uninstall and first-run hooks to
 * shortcuts, browser integration, registry values and startup settings. CheckAndUpdate downloads
 * and applies pending releases and returns the highest applied version string, or null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using eSign.Core;
using eSign.Core.Helpers;
using eSign.Core.Migrations;
using eSign.Stdio.Integration;
using Microsoft.Win32;
using Squirrel;

namespace eSign.Update
{
    public static class Updater
    {
        private static UpdateManager s_updateMgr;

        public static void HandleInstallerEvent()
        {
            var mgr = GetUpdateManager();
            // Without a manager no hooks are registered.
            if (mgr == null) return;

            SquirrelAwareApp.HandleEvents(
                onInitialInstall: v =>
                {
                    mgr.CreateShortcutForThisExe();

                    BrowserIntegration.InstallAllBrowsers();
                },
                onAppUpdate: v =>
                {
                    mgr.CreateShortcutForThisExe();

                    BrowserIntegration.ReInstall();
                },
                onAppUninstall: v =>
                {
                    mgr.RemoveShortcutForThisExe();
                    RemoveAppDisplayIcon();
                    BrowserIntegration.RemoveAllIntegrations();

                    // Uninstall also turns off automatic startup of both the updater and the ws
                    // server.
                    RegHelper.EnableUpdaterStartup(false);
                    RegHelper.EnableWsServerStartup(false);
                },
                onFirstRun: () =>
                {
                    mgr.CreateShortcutForThisExe();
                    SetAppDisplayIcon();
                    Migration.Seed();

                    // Show blocks until the welcome's domain finishes, so the ws and update
                    // processes start only after it closes.
                    ShowFirstRunWelcome();

                    if (Settings.WsIntegrationEnabled)
                    {
                        Helper.StartAppProcess("ws");
                    }

                    if (Settings.AutoUpdateEnabled)
                    {
                        Helper.StartAppProcess("update");
                    }
                }
            );
        }

        private static void ShowFirstRunWelcome()
        {
            using (var v1Install = V1Installation.Find())
            {
                // Show is told whether a V1 installation was found; when it returns true, that
                // installation is uninstalled.
                var replace = new Splash().Show(v1Install != null);

                if (replace) v1Install.Uninstall();
            }
        }

        internal static UpdateManager GetUpdateManager()
        {
            // If CreateManager returns null, the field stays null and the next call tries again.
            return s_updateMgr ?? (s_updateMgr = CreateManager());
        }

        internal static UpdateManager CreateManager()
        {
            // Any exception while building the downloader or manager yields null, which callers
            // treat as updates being unavailable.
            try
            {
                var downloader = new GardaTixUpdateDownloader();
                // The feed comes from settings.ini (update-url); its default is the product's update URL.
                return new UpdateManager(Settings.UpdateUrl, null, null, downloader);
            }
            catch
            {
                return null;
            }
        }

        public static bool IsAvailable()
        {
            return GetUpdateManager() != null;
        }

        internal static async Task<bool> CheckUpdatesAvailable(Action<int> progress = null)
        {
            var updateManager = GetUpdateManager();
            if (updateManager == null) return false;

            // Passing true makes Squirrel ignore delta packages and use full packages.
            var info = await updateManager.CheckForUpdate(true, progress);
            return info != null && info.ReleasesToApply.Count > 0;
        }

        internal static async Task<string> CheckAndUpdate(UpdateManager updateManager, Func<UpdateInfo, bool> beforeUpdate = null)
        {
            if (updateManager == null) return null;

            var info = await updateManager.CheckForUpdate(true);
            if (info.ReleasesToApply.Count > 0)
            {
                // beforeUpdate can veto the update: returning false skips download and apply and
                // yields null.
                if (beforeUpdate != null && !beforeUpdate(info)) return null;

                await updateManager.DownloadReleases(info.ReleasesToApply);
                await updateManager.ApplyReleases(info);

                // Sorting by System.Version picks the newest release numerically: 1.10.0 and 1.9.2
                // give 1.10.0, where a string sort would pick 1.9.2.
                return info.ReleasesToApply.Select(x => x.Version.ToString()).OrderByDescending(x => new Version(x)).First();
            }

            return null;
        }

        public static async Task UpdateAndRestart(string restartArgs)
        {
            var updatedApp = await CheckAndUpdate(GetUpdateManager());
            if (updatedApp != null)
            {
                // A restart happens only when CheckAndUpdate reports an applied version.
                UpdateManager.RestartApp(null, restartArgs);
            }
        }

        public static async Task RestartWhenExited(string updaterVerb)
        {
            await UpdateManager.RestartAppWhenExited(null, updaterVerb);
        }

        private static void SetAppDisplayIcon()
        {
            // When the key is null, nothing is written.
            using (var key = RegHelper.OpenInstalltionKey(true))
            {
                if (key != null)
                {
                    // Sets the entry's DisplayIcon to the launcher path derived from the key.
                    key.SetValue("DisplayIcon", Helper.GetLauncherPath(key));
                }
            }
        }

        private static void RemoveAppDisplayIcon()
        {
            using (var key = RegHelper.OpenInstalltionKey(true))
            {
                if (key != null)
                {
                    // Passing false means a missing value does not throw.
                    key.DeleteValue("DisplayIcon", false);
                }
            }
        }

        public static void Cleanup()
        {
            // Only the cached manager is disposed; managers from CreateManager, as used in
            // Program, are disposed by their callers.
            if (s_updateMgr != null) s_updateMgr.Dispose();
        }
    }
}
