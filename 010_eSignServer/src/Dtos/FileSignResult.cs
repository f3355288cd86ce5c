/*
 * Signing outcome linking the source file id to the produced file id, with an Error field.
 */
namespace eSign.Server.Dtos
{
	internal class FileSignResult
	{
		public string SourceFileId { get; set; }
		public string FileId { get; set; }
		public Error Error { get; set; }
	}
}
