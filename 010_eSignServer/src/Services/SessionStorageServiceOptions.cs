/*
 * Supplies the storage root for the current session. The folder path is computed from the session
 * id on first read and cached, so later reads keep that same path.
 */
using eSign.Core;
using eSign.Server.Abstraction;

namespace eSign.Server.Services
{
    internal class SessionStorageServiceOptions : IStorageServiceOptions
    {
        private readonly ISessionService _session;
        private string? _rootDir;

        public SessionStorageServiceOptions(ISessionService session)
        {
            _session = session;
        }

        public string RootDir
        {
            get 
            {
                if (_rootDir == null)
                {
                    _rootDir = ServiceHelpers.GetStorageDirForSession(_session.SessionID);
                }
                return _rootDir; 
            }
        }
    }
}
