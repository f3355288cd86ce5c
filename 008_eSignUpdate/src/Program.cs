/*
 * Runs the background auto-updater process. It returns at once when auto-update is off or another
 * process already holds the global "updater" lock. It handles the optional --now and
 * --notif-updated arguments, then starts a Windows Forms timer and a message loop that keep the
 * process alive. The timer first fires after whatever is left of a day since the last check stored
 * in the registry, clamped to between three minutes and one day, and every day after that. Each
 * tick rereads settings, restarts into an already installed newer version, or checks the feed and
 * applies updates, scheduling a restart with the launch verb kept in s_verb.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using eSign.Components.Properties;
using eSign.Core;
using eSign.Core.Helpers;
using static eSign.Core.Log;
using Squirrel;
using Timer = System.Windows.Forms.Timer;

namespace eSign.Update
{
    public static class Program
    {
        private const string CMD_UPDATE_NOW = "--now";
        private const string CMD_ALERT_UPDATED = "--notif-updated";

        /// <summary>
        /// One day in milliseconds: the cap on the first interval, the interval after every tick,
        /// and the span measured from LastUpdateCheck.
        /// </summary>
        private const int DURATION = 24 * 60 * 60 * 1000; // 1 day
        /// <summary>
        /// How long the post-update balloon stays visible.
        /// </summary>
        private const int TIMEOUT = 60 * 1000; // 1 min

        /// <summary>
        /// Verb this process was started with; it is passed as the restart argument so the
        /// relaunched process runs in the same mode.
        /// </summary>
        private static string s_verb = null;

        public static void Run(string verb, string[] args)
        {
            if (!Settings.AutoUpdateEnabled) return;

            // The lock is held until Application.Run returns, so a second updater started
            // meanwhile exits immediately.
            using (var singleton = new SingleGlobalInstance(1, "updater"))
            {
                if (!singleton.HasHandle) return;

                s_verb = verb;

                if (args.Length > 0)
                {
                    switch (args[0])
                    {
                        // Updates immediately and restarts the app with the second argument, if
                        // any, as its arguments; the checking loop is not started in this case.
                        case CMD_UPDATE_NOW:
                            var restartArgs = args.Length > 1 ? args[1] : "";
                            Updater.UpdateAndRestart(restartArgs).Wait();

                            return;

                        // After the notice, the break leads on to the normal checking loop below.
                        case CMD_ALERT_UPDATED:
                            if (!IsWsServerRunning()) // only alert of update when plugin not run (only 1 alert)
                            {
                                var v = Helper.GetInstalledVersion();
                                Notify($"eSign đã cập nhật thành công lên phiên bản {v}", duration: TIMEOUT);
                            }

                            break;
                    }
                }

                // Application.Run with no form pumps messages for the timer until a tick calls
                // Application.Exit; if no update manager can be built, the method ends and the
                // lock is released.
                if (StartCheckingLoop())
                {
                    Application.Run();
                }
            }
        }

        /// <summary>
        /// Uses a temporary tray icon for the balloon and hides and disposes it after the same
        /// duration, so no icon stays behind.
        /// </summary>
        private static void Notify(string message, string title = null, int duration = 3000)
        {
            var icon = new NotifyIcon
            {
                Icon = Resources.icoAppIcon,
                Text = "eSign auto updater",
                Visible = true,
            };
            icon.ShowBalloonTip(duration, title, message, ToolTipIcon.Info);

            Task.Delay(duration).ContinueWith(_ =>
            {
                icon.Visible = false;
                icon.Dispose();
            });
        }

        private static bool StartCheckingLoop()
        {
            if (!IsAvailable()) return false;

            var appVer = Helper.GetInstalledVersion();

            var duration = GetRemainingTime();

            // Example: a check 23h50m ago leaves 600,000 ms, which is kept; one minute left is
            // raised to 180,000; a stored 0 gives a negative remainder, returned as 0 and also
            // raised to three minutes.
            var updateTimer = new Timer
            {
                Interval = (int)Math.Min(Math.Max(duration, 3 * 60 * 1000), DURATION),
            };
            updateTimer.Tick += async (sender, e) =>
            {
                // The timer is disabled while the async handler awaits, so no tick can start a
                // second check that overlaps this one.
                updateTimer.Enabled = false;
                updateTimer.Interval = DURATION;

                // Settings are reloaded on each tick, so switching auto-update off elsewhere ends
                // this updater at its next tick.
                if (IsDisabled())
                {
                    updateTimer.Stop();
                    updateTimer.Dispose();

                    Application.Exit();

                    return;
                }

                // When the newest installed version is above the one read at startup, the process
                // restarts into it without contacting the feed.
                var latestVer = Helper.GetLatestInstalledVersion();
                if (Helper.VersionCompare(latestVer, appVer) > 0)
                {
                    updateTimer.Stop();
                    updateTimer.Dispose();

                    UpdateManager.RestartAppWhenExited(null, s_verb);

                    Application.Exit();
                }
                else
                {
                    // Failures inside are logged and come back as null, so they re-arm the timer
                    // just as "no update" does.
                    var updatedVer = await CheckForUpdate();

                    if (updatedVer != null)
                    {
                        updateTimer.Stop();
                        updateTimer.Dispose();

                        // Only a Major or Minor difference adds --notif-updated, which makes the
                        // restarted updater show the balloon; other differences restart silently.
                        var diff = Helper.VersionDiff(appVer, updatedVer);

                        var verb = s_verb;
                        if (diff == VersionDifference.Major || diff == VersionDifference.Minor)
                            verb += " " + CMD_ALERT_UPDATED;

                        UpdateManager.RestartAppWhenExited(null, verb);

                        Application.Exit();
                    }
                    else
                    {
                        // Saving the time lets a restarted updater wait out the rest of the day
                        // instead of checking at once.
                        SetLastUpdateCheck();

                        updateTimer.Enabled = true;
                    }
                }
            };

            updateTimer.Start();

            return true;
        }

        private static bool IsDisabled()
        {
            Settings.Reload();

            return !Settings.AutoUpdateEnabled;
        }

        /// <summary>
        /// Builds and disposes a throwaway manager only to test that one can be created;
        /// CreateManager returns null when construction throws.
        /// </summary>
        private static bool IsAvailable()
        {
            using (var updateMgr = Updater.CreateManager())
            {
                return updateMgr != null;
            }
        }

        /// <summary>
        /// Any failure while checking or applying is logged and reported as "no update".
        /// </summary>
        private static async Task<string> CheckForUpdate()
        {
            try
            {
                using (var updateMgr = Updater.CreateManager())
                {
                    return await Updater.CheckAndUpdate(updateMgr);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Update check failed");
            }

            return null;
        }

        /// <summary>
        /// Tries to take the "ws" lock: if it cannot be obtained, another process holds it and the
        /// server counts as running; if it is obtained, it is released straight away.
        /// </summary>
        private static bool IsWsServerRunning()
        {
            using (var singleton = new SingleGlobalInstance(1, "ws"))
            {
                return !singleton.HasHandle; // When second time run, the singleton handle will be open, not created
            }
        }

        private static long GetRemainingTime()
        {
            var lastCheckTime = GetLastUpdateCheck();

            // A negative stored time means a check is due now.
            if (lastCheckTime < 0) return 0;

            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Example: a check 20 hours ago leaves 14,400,000 ms (4 hours); a check 30 hours ago
            // gives a negative value, returned as 0.
            var duration = lastCheckTime + DURATION - now;

            return duration > 0 ? duration : 0;
        }

        private static long GetLastUpdateCheck()
        {
            // Holds UTC Unix milliseconds as written by SetLastUpdateCheck.
            return RegHelper.GetValue("LastUpdateCheck", 0L);
        }

        private static void SetLastUpdateCheck()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // A failed registry write is only logged, so the next start measures from the older
            // stored time.
            try
            {
                RegHelper.SetValue("LastUpdateCheck", now);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving last update check time");
            }
        }
    }
}
