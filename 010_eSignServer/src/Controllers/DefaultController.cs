/*
 * Reports host name and version information and passes license tokens to the license service; the
 * class carries the IgnoreLicenseCheck marker.
 */
using eSign.Core;
using eSign.Server.Abstraction;
using eSign.Server.Dtos;
using System;

namespace eSign.Server.Controllers
{
	[IgnoreLicenseCheck]
	internal class DefaultController
	{
		private readonly ILicenseService _licService;
		private readonly HostInfo _hostInfo;
		public DefaultController(ILicenseService licService, HostInfo hostInfo)
		{
			_licService = licService;
			_hostInfo = hostInfo;
		}

		public HostInfoDto GetHostInfo()
		{
			// FullVersion comes from the app version; Name and Version fall back to fixed defaults
			// when HostInfo or its fields are null.
			var asmVer = Helper.GetAppVersion();
			return new HostInfoDto
			{
				Name = _hostInfo?.Name ?? "Daldaza eSign",
				Version = _hostInfo?.MajorVersion ?? "2",
				FullVersion = asmVer.ToString(),
				ProtocolVersion = "2.0"
			};
		}

		public void SetLicense(string token)
		{
			_licService.SetLicense(token);
		}
	}
}
