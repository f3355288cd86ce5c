/*
 * Hands a link or file to the Windows shell, which picks the program that opens it, and swallows
 * every exception so that a failed launch never reaches the caller.
 */
using System.Diagnostics;

namespace eSign.UI
{
    static class Helpers
    {
        public static void OpenLink(string link)
        {
            try
            {

                ProcessStartInfo start = new ProcessStartInfo();
                start.FileName = link;
                start.UseShellExecute = true;
                start.CreateNoWindow = true;

                Process process = new Process();
                process.StartInfo = start;
                process.EnableRaisingEvents = true;
                try
                {
                    process.Start();
                }
                catch
                {
                }
            }
            catch
            { }
        }
    }
}
