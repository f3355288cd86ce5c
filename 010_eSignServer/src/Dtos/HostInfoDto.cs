/*
 * Host description returned by DefaultController.GetHostInfo, filled from HostInfo and the
 * application version.
 */
using eSign.Server.Abstraction;
using System;

namespace eSign.Server.Dtos
{
	internal class HostInfoDto
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public string FullVersion { get; set; }
		public string ProtocolVersion { get; set; }
	}
}
