/*
 * Contract for file storage: files are created or pushed from a stream, then addressed by string
 * id for info, reading, location lookup and deletion, plus a ClearSessionData call that
 * FileController.Dispose makes.
 */
using Newtonsoft.Json;
using eSign.Server.Files;
using System.IO;
using System.Threading.Tasks;
using System;

namespace eSign.Server.Abstraction
{
	public interface IStorageService
	{
		Task<WorkingFileInfo> CreateFile(string name, string type = null, Func<Stream, Task> write = null);
		Task<WorkingFileInfo> PushFile(string name, string type, Stream binaryStream);
		void Delete(string id);
		WorkingFileInfo GetInfo(string fileId);
		Stream OpenReadStream(string fileId);
		string ResolveFileLocation(string id);
		void ClearSessionData();
	}
}
