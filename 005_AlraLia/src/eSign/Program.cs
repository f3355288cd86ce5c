/*
 * Routes the first command-line argument to the stdio, ws, update or ui subprogram and passes the
 * remaining arguments on. With no argument or an unknown one, it handles installer events, tries
 * to start the updater, optionally starts ws mode as a separate process of the same app, then runs
 * the UI in this process.
 */
using System;
using eSign.Core;
using eSign.Core.Helpers;
using eSign.Server.Abstraction;
using eSign.Stdio;
using eSign.UI;
using eSign.Update;
using eSign.WS;
using System.Security.Cryptography.X509Certificates;

namespace eSign
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string command = null;
            string[] arguments;

            if (args.Length > 0)
            {
                command = args[0];

                // For example, args ["ws","--no-alert"] gives command "ws" and arguments
                // ["--no-alert"].
                var argsCount = args.Length - 1;
                arguments = new string[argsCount];
                if (argsCount > 0)
                    Array.Copy(args, 1, arguments, 0, argsCount);
            }
            else
            {
                arguments = new string[0];
            }

            switch (command)
            {
                case "stdio":
                    Stdio.Program.Run(command, arguments);
                    return;
                case "ws":
                    WS.Program.HostInfo = new HostInfo()
                    {
                        LicenseCert = null,
                        Id = "AlraLia",
                        Name = "Contoso eSign",
                        Edition = "Standard",
                        MajorVersion = "2",
                        Version = Helper.GetAppVersion().ToString()
                    };
                    WS.Program.Run(command, arguments);
                    return;
                case "update":
                    Update.Program.Run(command, arguments);
                    return;
                case "ui":
                    UI.Program.Run(command, arguments);
                    return;
                default:
                    // Cleanup runs even if HandleInstallerEvent throws, but that exception still
                    // ends Main before the UI starts.
                    try { Updater.HandleInstallerEvent(); }
                    finally { Updater.Cleanup(); }
                    break;
            }

            // Any failure while starting the updater is swallowed so the UI still opens.
            try
            {
                EnsureUpdaterRunning();
            }
            catch { }

            if (Settings.WsIntegrationEnabled)
                Helper.StartAppProcess("ws --no-alert");

            // Here the command is null or an unrecognized value, and it is passed on unchanged.
            UI.Program.Run(command, arguments);
        }

        private static void EnsureUpdaterRunning()
        {
            if (!Settings.AutoUpdateEnabled) return;
            // Skips the start when another "updater" instance is already running, so only one
            // updater runs.
            if (SingleGlobalInstance.HasInstanceRunning("updater")) return;
            Helper.StartAppProcess("update --no-delay");
        }
    }
}
