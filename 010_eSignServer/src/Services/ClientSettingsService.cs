/*
 * Applies a client settings schema for an origin when the manager reports that version as not yet
 * applied, then opens the client settings window for that origin and awaits it.
 */
using eSign.Core.ClientSettings;
using eSign.Server.ClientSettings;
using eSign.Server.GUIs;
using System;
using System.Threading.Tasks;

namespace eSign.Server.Services
{
    public class ClientSettingsService
    {
        private readonly ClientSettingsManager _mgr;

        public ClientSettingsService(ClientSettingsManager mgr)
        {
            _mgr = mgr;
        }

        public async Task ApplySchema(string origin, ClientSettingsSchema schema)
        {
            // A null, empty or whitespace origin is silently ignored.
            if (string.IsNullOrWhiteSpace(origin))
            {
                return;
            }
            if (!_mgr.IsApplied(origin, schema.Version))
            {
                _mgr.ApplySchema(origin, schema);
                await GUIProgram.Start<ClientSettingsProgram>(origin);
            }
        }
    }
}
