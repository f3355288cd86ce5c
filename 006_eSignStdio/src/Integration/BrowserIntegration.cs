/*
 * Installs, removes and checks a browser integration by running per-browser command scripts and
 * reading their exit codes. Each public method first matches the browser ID against the supported
 * list, which holds only "chrome". It then calls ExecuteScript, which starts install.cmd,
 * remove.cmd or check.cmd from a "browser/<id>" folder beside the assembly and waits up to three
 * seconds. A nonzero exit code means failure for install and remove, and "not installed" for the
 * check. The bulk methods loop over supported or integrated browsers and swallow each per-browser
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using eSign.Core;

namespace eSign.Stdio.Integration
{
    public static class BrowserIntegration
    {
        public const string BS_CHROME = "chrome";

        /// <summary>
        /// Milliseconds given to WaitForExit; a script still running after 3000 ms becomes a
        /// TimeoutException, wrapped in IntegrationException.
        /// </summary>
        private const int SCRIPT_EXEC_TIMEOUT = 3000;

        /// <summary>
        /// Resolved as &lt;assemblyDir&gt;/browser/&lt;id&gt;/&lt;name&gt;, so each supported
        /// browser needs its own folder holding these three scripts.
        /// </summary>
        private const string SCR_INSTALL = "install.cmd";
        private const string SCR_REMOVE = "remove.cmd";
        private const string SCR_CHECK = "check.cmd";

        /// <summary>
        /// Install integration
        /// </summary>
        /// <param name="browser"></param>
        /// <exception cref="IntegrationException"></exception>
        public static void Install(string browser)
        {
            // Passing true makes an unsupported ID throw BrowserNotSupportException before any
            // script runs, whereas Remove and IsInstalled just return quietly.
            CheckBrowser(browser, true);

            var rc = ExecuteScript(browser, SCR_INSTALL);

            // exit code != 0 - error
            if (rc != 0)
                throw new IntegrationException($"Installation script returns {rc}");
        }

        /// <summary>
        /// Remove integrations
        /// </summary>
        /// <param name="browser"></param>
        /// <exception cref="IntegrationException"></exception>
        public static void Remove(string browser)
        {
            // An unsupported ID is a silent no-op here, not an error.
            if (!CheckBrowser(browser))
                return;

            var rc = ExecuteScript(browser, SCR_REMOVE);

            // exit code != 0 - error
            if (rc != 0)
                throw new IntegrationException($"Installation script returns {rc}");
        }

        /// <summary>
        /// Determinates integration with browser is installed 
        /// </summary>
        /// <returns></returns>
        public static bool IsInstalled(string browser)
        {
            if (!CheckBrowser(browser))
                return false;

            // A script that cannot start or times out throws IntegrationException rather than
            // returning false.
            var rc = ExecuteScript(browser, SCR_CHECK);

            // exit code 0 - is installed
            return rc == 0;
        }

        /// <summary>
        /// Install integration to all supported browsers
        /// </summary>
        public static void InstallAllBrowsers()
        {
            // Each browser is tried on its own, so one failure neither stops the rest nor reaches
            // the caller.
            foreach (var browser in GetSupportedBrowsers())
            {
                try
                {
                    Install(browser);
                }
                catch
                {
                    // avoid errors
                }
            }
        }

        /// <summary>
        /// Remove all integrations removes
        /// </summary>
        public static void RemoveAllIntegrations()
        {
            // Only browsers whose check script exits with 0 are removed.
            foreach (var browser in GetIntegratedBrowsers())
            {
                try
                {
                    Remove(browser);
                }
                catch
                {
                    // avoid errors
                }
            }
        }

        /// <summary>
        /// Remove and install again all integrated browsers
        /// </summary>
        public static void ReInstall()
        {
            // Each browser is reinstalled even when its removal failed, because the two steps have
            // separate catches.
            foreach (var browser in GetIntegratedBrowsers())
            {
                try
                {
                    Remove(browser);
                }
                catch
                {
                    // avoid errors
                }

                try
                {
                    Install(browser);
                }
                catch
                {
                    // avoid errors
                }
            }
        }

        /// <summary>
        /// Get all integrated browsers usualy setup it
        /// </summary>
        public static IEnumerable<string> GetIntegratedBrowsers()
        {
            // The filter is lazy, so check.cmd runs again for each supported browser every time
            // the result is enumerated; any exception from the check counts as not installed.
            return GetSupportedBrowsers().Where(x =>
                                                 {
                                                     try
                                                     {
                                                         return IsInstalled(x);
                                                     }
                                                     catch
                                                     {
                                                         return false;
                                                     }
                                                 });
        }

        /// <summary>
        /// Returns all supported IDs browsers
        /// </summary>
        public static IEnumerable<string> GetSupportedBrowsers()
        {
            // Matched with case-sensitive string equality in CheckBrowser, so "Chrome" is not
            // supported.
            return new[] { BS_CHROME };
        }

        /// <summary>
        /// A null or unknown ID is not contained, so it returns false or throws when throwing is
        /// true.
        /// </summary>
        private static bool CheckBrowser(string browser, bool throwing = false)
        {
            if (GetSupportedBrowsers().Contains(browser))
                return true;

            if (throwing)
                throw new BrowserNotSupportException("Browser '" + browser + "' is not supported.");

            return false;
        }

        private static int ExecuteScript(string browser, string scriptName)
        {
            try
            {
                // For example, chrome with install.cmd gives
                // <assemblyDir>/browser/chrome/install.cmd.
                var integrationScript = System.IO.Path.Combine(Helper.GetAssemblyDir(), "browser", browser, scriptName);

                var psi = new ProcessStartInfo
                              {
                                  FileName = integrationScript,
                                  RedirectStandardOutput = false,
                                  RedirectStandardError = false,
                                  UseShellExecute = true, // need, because the script will creates native Registry Keys.
                                  CreateNoWindow = true,
                                  WindowStyle = ProcessWindowStyle.Hidden
                              };

                using (var p = new Process())
                {
                    p.StartInfo = psi;
                    p.Start();
                    // Returns after the process exits or the timeout passes; HasExited tells the
                    // two cases apart, and ExitCode is only read when the process exited.
                    p.WaitForExit(SCRIPT_EXEC_TIMEOUT);

                    // process code
                    if (p.HasExited)
                        return p.ExitCode;

                    throw new TimeoutException("Scipt execution timeout");
                }
            }
            catch (Exception ex)
            {
                // Every failure in this method, including a missing script and the timeout,
                // reaches callers as IntegrationException with the original exception as inner.
                throw new IntegrationException("Error execute integration script.", ex);
            }
        }
    }

    /// <summary>
    /// Thrown only by CheckBrowser when throwing is true, which is the Install path.
    /// </summary>
    [Serializable]
    public class BrowserNotSupportException : Exception
    {
        public BrowserNotSupportException() { }
        public BrowserNotSupportException(string message) : base(message) { }
        public BrowserNotSupportException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// The protected constructor lets the serializer rebuild the exception.
        /// </summary>
        protected BrowserNotSupportException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Covers both script start or timeout failures and nonzero exit codes from install and remove.
    /// </summary>
    [Serializable]
    public class IntegrationException : Exception
    {
        public IntegrationException() { }
        public IntegrationException(string message) : base(message) { }
        public IntegrationException(string message, Exception inner) : base(message, inner) { }
        protected IntegrationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
