/*
 * Mutable host description: an optional license certificate plus id, name, edition and version
 * strings, all nullable.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace eSign.Server.Abstraction
{
	public class HostInfo
	{
		public X509Certificate2? LicenseCert { get; set; }
		public string? Id { get; set; }
		public string? Name { get; set; }
		public string? Edition { get; set; }
		public string? Version { get; set; }
		public string? MajorVersion { get; set; }
	}
}
