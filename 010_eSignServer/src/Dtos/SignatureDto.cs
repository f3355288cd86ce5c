/*
 * Describes one signature: its name, a default flag, a selection mode serialized by name, an
 * appearance key, an inline appearance and auto-positioning.
 */
using eSign.Core.Signatures;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace eSign.Server.Dtos
{
	[System.Serializable]
	internal class SignatureDto
	{
		public string Name { get; set; }
		public bool IsDefault { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public SignatureSelectionDto Selection { get; set; }

		public string AppearanceKey { get; set; }

		public SignatureAppearanceDto Appearance { get; set; }

		public SignatureAutoPosition AutoPosition { get; set; }
	}
}
