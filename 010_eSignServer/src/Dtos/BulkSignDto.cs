/*
 * Adds nothing to SignatureDto; it only gives the same shape a separate type.
 */
namespace eSign.Server.Dtos
{
	internal class BulkSignDto : SignatureDto
	{
		public BulkSignDto()
		{
		}
	}
}
