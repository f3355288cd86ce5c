/*
 * Gives one session id per instance, created on first read as a random GUID string and regenerated
 * until no storage folder or file exists for it.
 */
using System;
using eSign.Server.Abstraction;

namespace eSign.Server.Services
{
    public class SessionService : ISessionService
    {
        private string? _sessionID;

        public string SessionID
        {
            get
            {
                if (_sessionID == null)
                {
                    _sessionID = GenerateSessionId();
                }
                return _sessionID;
            }
        }

        private string GenerateSessionId()
        {
            string id = Guid.NewGuid().ToString();
            while (!ServiceHelpers.IsSessionIdAvailable(id))
            {
                id = Guid.NewGuid().ToString();
            }
            return id;
        }
    }
}
