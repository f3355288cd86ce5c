/*
 * Maps session ids to per-session storage folders under the "files" folder of the user data
 * directory.
 */
using System.IO;
using eSign.Core;
using eSign.Server.Abstraction;

namespace eSign.Server.Services
{
    static class ServiceHelpers
    {
        public static string GetStorageDirForSession(string sessionId)
        {
            return Path.Combine(Helper.GetUserDataDir(), "files", sessionId);
        }

        /// <summary>
        /// A null id is never available; otherwise an id is free only when neither a file nor a
        /// directory exists at its folder path.
        /// </summary>
        public static bool IsSessionIdAvailable(string? sesId)
        {
            if (sesId == null)
            {
                return false;
            }
            var dir = GetStorageDirForSession(sesId);
            return !Directory.Exists(dir) && !File.Exists(dir);
        }
    }
}
