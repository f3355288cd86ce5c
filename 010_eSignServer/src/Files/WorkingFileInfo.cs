/*
 * File descriptor used by storage and by FileController; files are addressed by their Id.
 */
namespace eSign.Server.Files
{
	public class WorkingFileInfo
	{
		public string Name { get; set; }
		public string Id { get; set; }
		public string Type { get; set; }
		public long Size { get; set; }	// file size in byte
	}
}
