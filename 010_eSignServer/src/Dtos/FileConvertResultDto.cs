/*
 * Data holder for a converted file's id, target type and file type.
 */
namespace eSign.Server.Dtos
{
	internal class FileConvertResultDto
	{
		public string FileId { get; set; }
		public string TargetType { get; set; }
		public string FileType { get; set; }
	}
}
