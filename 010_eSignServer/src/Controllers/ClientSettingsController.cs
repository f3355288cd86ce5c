/*
 * Thin controller that forwards an origin and version check to ClientSettingsManager and schema
 * application to ClientSettingsService.
 */
using System.Threading.Tasks;

using eSign.Core.ClientSettings;

using eSign.Server.Abstraction;
using eSign.Server.Services;

namespace eSign.Server.Controllers
{
	internal class ClientSettingsController
	{
		private readonly ClientSettingsManager _stMgr;
		private readonly ClientSettingsService _stService;
		public ClientSettingsController(ClientSettingsManager stMgr, ClientSettingsService stService)
		{
			_stMgr = stMgr;
			_stService = stService;
		}

		/// <summary>
		/// Origin parameters carry the ClientOrigin marker; the version string reaches the manager
		/// unchanged.
		/// </summary>
		public bool IsSettingsApplied([ClientOrigin] string origin, string version)
			=> _stMgr.IsApplied(origin, version);

		public async Task ApplySettingsSchema([ClientOrigin]string origin, ClientSettingsSchema schema)
			=> await _stService.ApplySchema(origin, schema);
	}
}
