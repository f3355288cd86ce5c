/*
 * Signature appearance overrides; every scalar is nullable, so values absent from JSON stay null,
 * and the two alignment enums are written and read as their member names.
 */
using eSign.Core.Signatures;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace eSign.Server.Dtos
{
	[System.Serializable]
	internal class SignatureAppearanceDto
	{
		public string FontFamily { get; set; }
		public float? FontSize { get; set; }
		public FontStyle? FontStyle { get; set; }
		public int? TextColor { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public TextAlign? TextAlign { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public VerticalAlign? VerticalAlign { get; set; }
		public bool? WrapText { get; set; }
		public List<SignatureField> Fields { get; set; }
	}
}
