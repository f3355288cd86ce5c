/*
 * Appends timestamped lines to an app.log file in a fixed subfolder of local application data. The
 * static constructor works out the path and creates the folder once, before the first Write.
 */
using System;
using System.IO;

namespace AlraLia
{
    static class Log
    {
        private static string _logPath;
        static Log()
        {
            string dir = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            _logPath = Path.Combine(dir, "Daldaza_JSC", "eSign");
            if (!Directory.Exists(_logPath))
            {
                Directory.CreateDirectory(_logPath);
            }
            _logPath = Path.Combine(_logPath, "app.log");
        }
        public static void Write(string message)
        {
            // Append mode keeps earlier entries; the file is reopened and closed on every call.
            using (var writer = new System.IO.StreamWriter(_logPath, true))
            {
                // DateTime.Now.ToString() uses the current culture, so the timestamp format varies
                // by machine settings.
                writer.Write(DateTime.Now.ToString());
                writer.WriteLine("\t" + message);
            }
        }
    }
}
