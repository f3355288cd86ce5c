/*
 * Serializable wrapper holding the list of signatures for native-UI signing.
 */
using System.Collections.Generic;

namespace eSign.Server.Dtos
{
	[System.Serializable]
	internal class SignOptionsDto
	{
		public List<SignatureDto> Signatures { get; set; }
	}
}
