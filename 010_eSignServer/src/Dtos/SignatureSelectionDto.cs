/*
 * Selection modes for a signature, which SignatureDto serializes by name.
 */
namespace eSign.Server.Dtos
{
	public enum SignatureSelectionDto
	{
		User,
		Named,
		Preset,
		None
	}
}
