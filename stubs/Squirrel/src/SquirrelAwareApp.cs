// Stand-in for Squirrel.Windows (SquirrelAwareApp): a small working replacement of only the members eSign uses; not the library's code.
using System;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Reads the first command-line argument; install, update, obsolete and uninstall events run
        /// their handler and then exit the process, first run calls its handler and returns.
        /// </summary>
        public static void HandleEvents(
            Action<Version> onInitialInstall = null,
            Action<Version> onAppUpdate = null,
            Action<Version> onAppUninstall = null,
            Action onFirstRun = null)
        {
            var args = Environment.GetCommandLineArgs();
            if (args.Length < 2) return;

            Version version = null;
            if (args.Length > 2) Version.TryParse(args[2], out version);

            switch (args[1])
            {
                case "--squirrel-install":
                    onInitialInstall?.Invoke(version);
                    Environment.Exit(0);
                    break;
                case "--squirrel-updated":
                    onAppUpdate?.Invoke(version);
                    Environment.Exit(0);
                    break;
                case "--squirrel-obsolete":
                    Environment.Exit(0);
                    break;
                case "--squirrel-uninstall":
                    onAppUninstall?.Invoke(version);
                    Environment.Exit(0);
                    break;
                case "--squirrel-firstrun":
                    onFirstRun?.Invoke();
                    break;
            }
        }
    }
}
